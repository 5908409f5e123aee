/*
 * Holds data shapes for boards, materials, resources, calendar events and messages, plus a brush
 * converter for a calendar control. Each list comes wrapped in a class with a single list
 * property. Property names are lowercase to match the keys in the sample JSON kept in the
 * comments. The Board page reads Boards to find a board's totalMessages and binds
 * Messages.messages as its list items. ColorConverter colours days found in its Dates collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Windows.Media;
using WPControls;
using System.Collections;

namespace CampusIXTEVEL.Clases
{
    public class Board
    {
        //{ "id": "6263", "subtype": "", "title": "General", "code": "", 
        //"domainId": "4213", "unreadMessages": 1194, "totalMessages": 5
        public string id { get; set; }
        public string subtype { get; set; }
        public string title { get; set; }
        public string code { get; set; }
        public string domainId { get; set; }
        /// <summary>
        /// These counts are numbers in the sample JSON, so they are ints, while the ids are
        /// strings.
        /// </summary>
        public int unreadMessages { get; set; }
        /// <summary>
        /// The Board page pages against this in steps of ten: 25 gives three pages.
        /// </summary>
        public int totalMessages { get; set; }
    }

    public class Boards
    {
        public List<Board> boards { get; set; }
    }

    public class Material
    {
        public string id { get; set; }
        public string type { get; set; }
        public string title { get; set; }
        public string url { get; set; }
    }
    public class Materials
    {
        public List<Material> materials { get; set; }
    }
    public class ResourceMapping
    {
        //[{"id": "177", "type": "Materials", "subtype": "", "title": "Materiales", "code": "EA0001_M0_ESCR", "domainId": "46" },
        public string id { get; set; }
        public string type { get; set; }
        public string subtype { get; set; }
        public string title { get; set; }
        public string code { get; set; }
        public string domainId { get; set; }
    }

    public class ResourcesMapping
    {
        public List<ResourceMapping> resources { get; set; }
    }

    public class Evento
    {
        //[{"id": "137", "title": "Tareas a entregar este mes", "url": "/webapps/campus_ixtevel/editadmin/calends.php?action=detal&amp;id=137", 
        //"summary": "[requer]Tareas a entregar este mes", "start": "2012-02-01T00:10:00+01:00", "end": "2012-02-02T00:10:00+01:00" },
        public string id { get; set; }
        public string url { get; set; }
        public string summary { get; set; }
        /// <summary>
        /// Kept as text, such as the sample's ISO 8601 times with a UTC offset; nothing here parses
        /// them.
        /// </summary>
        public string start { get; set; }
        public string end { get; set; }
    }

    public class Eventos
    {
        public List<Evento> events { get; set; }
    }


    /// <summary>
    /// Convert picks a brush from the day, whether it is selected and which brush type is asked
    /// for, and falls back to defaultValue.
    /// </summary>
    public class ColorConverter : IDateToBrushConverter
    {

        /// <summary>
        /// Days to highlight; null is allowed and leaves every day at the default brush.
        /// </summary>
        public System.Collections.Generic.IEnumerable<DateTime> Dates { get; set; }
        

        public System.Windows.Media.Brush Convert(DateTime dateTime, bool isSelected, System.Windows.Media.Brush defaultValue, BrushType brushType)
        {
            if (brushType == BrushType.Background)
            {
                if (isSelected)
                {
                    return new SolidColorBrush(Colors.Green);
                }
                else
                {
                    // Only the date part of each entry is compared, while dateTime is used as
                    // passed: an entry at 14:30 on a day matches that day at 00:00, not at 09:00.
                    if (Dates != null && Dates.Any(d => (d.Date == dateTime)))
                    {
                        // Yellow at alpha 129 of 255, about half opaque, so the cell beneath shows
                        // through.
                        return new SolidColorBrush(Color.FromArgb(129, 255, 255, 0));
                    }
                    else
                    {
                        return defaultValue;
                    }
                }
            }
            else
            {
                // Any brush type other than background goes red for a listed day, whether or not
                // that day is selected.
                if ((Dates != null) && Dates.Any(d => (d.Date == dateTime)))
                {
                    return new SolidColorBrush(Colors.Red);
                }
                else
                {
                    return defaultValue;
                }
            }
        }
    }


    /// <summary>
    /// Mapeos de interfaz
    /// </summary>
    public class InboxMapping
    {
        public String id;
        public String name;
        public long unreadMessages;
        public long totalMessages;
    }


    public class MessageMapping
    {
        /// <summary>
        /// {"totalMessages": 45, 
        /// "unreadMessages": 0, 
        /// "id": "1", 
        /// "snippet": "Calendario de Expresión escrita (IN6010_60616) Calendario de actividades del curso de Expresión escrita (IN6010_60616), Semestre de Otoño 2010-2011", 
        /// "subject": "Calendario de Expresión escrita (IN6010_60616)", 
        /// "date": "2010-07-31T02:02:00.000Z", 
        /// "color": 1, 
        /// "saved": false, 
        /// "status": 1, 
        /// "cc": "", 
        /// "ccEmail": "" }, 
        /// </summary>
        public string id { get; set; }
        public string subject { get; set; }
        public string snippet { get; set; }
        public string date { get; set; }
        /// <summary>
        /// color and status are numbers in the sample JSON, so they are ints, unlike the string id.
        /// </summary>
        public Int32 color { get; set; }
        public Int32 status { get; set; }

        public string from { get; set; }
        public string to { get; set; }
        public string cc { get; set; }

        public string body { get; set; }

        public override string ToString()
        {
            // With a null id only the type name is returned. With id "1", from null, subject
            // "Aviso" and color 1, the text is "CampusIXTEVEL.Clases.MessageMapping: 1||Aviso|1|",
            // where the null joins as empty.
            if (this.id != null)
            {
                return base.ToString() + ": " + this.id + "|" + this.from + "|" + this.subject + "|" + this.color + "|";
            }
            else
            {
                return base.ToString();
            }
        }
    }


    public class Messages
    {
        /// <summary>
        /// {"inbox": 
        /// [
        ///     {
        ///     "totalMessages": 45, 
        ///     "unreadMessages": 0, 
        ///     "id": "1", 
        ///     "snippet": "Calendario de Expresión escrita (IN6010_60616) Calendario de actividades del curso de Expresión escrita (IN6010_60616), Semestre de Otoño 2010-2011", 
        ///     "subject": "Calendario de Expresión escrita (IN6010_60616)", 
        ///     "date": "2010-07-31T02:02:00.000Z", 
        ///     "color": 1, 
        ///     "saved": false, 
        ///     "status": 1, 
        ///     "cc": "", 
        ///     "ccEmail": "" }, 
        /// ]
        /// }
        /// </summary>
        public List<MessageMapping> messages { get; set; }

        public override string ToString()
        {
            if (this.messages != null)
            {
                StringBuilder sb = new StringBuilder();
                // The text starts with the count, so an empty list gives just "|0: ".
                sb.Append("|" + this.messages.Count + ": ");
                foreach (MessageMapping mess in this.messages)
                {
                    sb.Append(" " + mess.ToString());
                }
                string texto = sb.ToString();
                // Only the built part is capped at 250 characters, not the type name in front of
                // it, and Math.Min keeps Substring within shorter texts.
                return base.ToString() + texto.Substring(0, Math.Min(250, texto.Length));
            }
            else
            {
                return base.ToString();
            }
        }
    }

}
