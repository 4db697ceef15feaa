using System;
using System.Xml;

namespace FendeBex.CS.Example {
   // Writes a CSV file as indented XML: dotnet run --project example -- <file.csv> [--headers]
   public class Program {
      public static void Main( string[] args ) {
         bool hasColumnHeaders = ( args.Length > 1 && args[1] == "--headers" );
         XmlWriterSettings settings = new XmlWriterSettings();
         settings.Indent = true;
         settings.OmitXmlDeclaration = true;
         using ( XmlCsvReader reader = new XmlCsvReader( args[0], hasColumnHeaders ) )
         using ( XmlWriter writer = XmlWriter.Create( Console.Out, settings ) )
            writer.WriteNode( reader, true );
         Console.WriteLine();
      }
   }
}
