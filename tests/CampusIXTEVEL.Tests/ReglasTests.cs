/*
 * Checks rules that need neither server nor phone: the brushes ColorConverter picks for calendar
 * days, StringEncodingConvert and the 250-character cut in Messages.ToString. The event date
 * carries a time of 00:10, yet midnight on 12 January counts as an event day, so days are compared
 * without their time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using CampusIXTEVEL.Clases;
using WPControls;
using Xunit;

namespace CampusIXTEVEL.Tests
{
    public class ReglasTests
    {
        private static readonly Brush Defecto = new SolidColorBrush(Colors.Red);
        private static readonly Clases.ColorConverter Conversor = new Clases.ColorConverter { Dates = new[] { new DateTime(2027, 1, 12, 0, 10, 0) } };

        [Fact]
        public void ElFondoMarcaElDiaElegidoYLosDiasConEventos()
        {
            // For the background, a chosen day is green, an unchosen day with an event is yellow
            // at alpha 129, and any other day gets back the very default brush, not a copy.
            var elegido = (SolidColorBrush)Conversor.Convert(new DateTime(2027, 1, 12), true, Defecto, BrushType.Background);
            Assert.Equal(Colors.Green, elegido.Color);
            var marcado = (SolidColorBrush)Conversor.Convert(new DateTime(2027, 1, 12), false, Defecto, BrushType.Background);
            Assert.Equal(Color.FromArgb(129, 255, 255, 0), marcado.Color);
            Assert.Same(Defecto, Conversor.Convert(new DateTime(2027, 1, 13), false, Defecto, BrushType.Background));
            // A converter with no Dates set treats every day as having no event.
            Assert.Same(Defecto, new Clases.ColorConverter().Convert(new DateTime(2027, 1, 12), false, Defecto, BrushType.Background));
        }

        [Fact]
        public void ElPrimerPlanoSoloMarcaLosDiasConEventos()
        {
            // For the foreground, an event day is red even when chosen, and the chosen state alone
            // changes nothing.
            var marcado = (SolidColorBrush)Conversor.Convert(new DateTime(2027, 1, 12), true, Defecto, BrushType.Foreground);
            Assert.Equal(Colors.Red, marcado.Color);
            Assert.Same(Defecto, Conversor.Convert(new DateTime(2027, 1, 13), true, Defecto, BrushType.Foreground));
            Assert.Same(Defecto, new Clases.ColorConverter().Convert(new DateTime(2027, 1, 12), true, Defecto, BrushType.Foreground));
        }

        [Fact]
        public void StringEncodingConvertPasaElTextoDeUnaCodificacionAOtra()
        {
            Assert.Equal("Expresión", Procedimientos.StringEncodingConvert("Expresión", "utf-8", "utf-16"));
            // US-ASCII has no ó, so it comes back as '?'.
            Assert.Equal("Expresi?n", Procedimientos.StringEncodingConvert("Expresión", "utf-8", "us-ascii"));
        }

        [Fact]
        public void MessagesToStringCortaLaListaA250Caracteres()
        {
            var pocos = new Messages { messages = new List<MessageMapping> { new MessageMapping { id = "1", from = "ana", subject = "Hola" } } };
            Assert.Equal(pocos.GetType() + "|1:  " + typeof(MessageMapping) + ": 1|ana|Hola|0|", pocos.ToString());
            var muchos = new Messages { messages = Enumerable.Range(1, 20).Select(i => new MessageMapping { id = i.ToString(), subject = "Asunto " + i }).ToList() };
            // With 20 messages the text runs past 250 characters after the type name, and that
            // part is cut to exactly 250. Without messages, only the type name is left.
            Assert.Equal(typeof(Messages).ToString().Length + 250, muchos.ToString().Length);
            Assert.Equal(typeof(Messages).ToString(), new Messages().ToString());
        }
    }
}
