namespace CampusIXTEVEL.Clases
{
    /// <summary>
    /// Concesión de acceso que devuelve el inicio de sesión (/oauth/token); el nombre de la propiedad es
    /// el del campo JSON.
    /// </summary>
    public class Licencia
    {
        public string access_token { get; set; }
    }

    /// <summary>
    /// La concesión actual, cuyo access_token envía cada petición; vacía hasta el inicio de sesión.
    /// </summary>
    public static class LicenciaActual
    {
        public static Licencia Licencia { get; set; } = new Licencia();
    }
}
