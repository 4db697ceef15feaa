/*
 * Checks that XmlCsvReader exposes a CSV file as an XmlReader. The file becomes a "csv" root
 * element with one element per line, and each field becomes an attribute named by the header line
 * or by a prefix plus the field's index. Each test writes its lines to a temporary file through
 * Csv and then walks the reader node by node, or hands it to XmlDocument or XmlWriter. Dispose
 * deletes the file after every test.
 */
using System;
using System.IO;
using System.Xml;
using FendeBex.CS;
using Xunit;

namespace FendeBex.CS.Tests {
   public class XmlCsvReaderTests : IDisposable {
      /// <summary>
      /// This is the XML expected from the header line "name,age" followed by two data lines. Rows
      /// show separate end tags rather than empty elements, which matches the EndElement nodes the
      /// reader yields for each row.
      /// </summary>
      private const string PEOPLE = "<csv><row name=\"ann\" age=\"30\"></row><row name=\"bob\" age=\"41\"></row></csv>";
      /// <summary>
      /// xUnit builds a new instance for every test, so each test gets its own temporary file.
      /// </summary>
      private string m_path = Path.GetTempFileName();
      //
      public void Dispose() {
         File.Delete( m_path );
      }
      // writes the test's own CSV file and gives its path
      private string Csv( params string[] lines ) {
         // Overwrites any earlier content, so a second call in the same test replaces the first
         // file at the same path.
         File.WriteAllLines( m_path, lines );
         return m_path;
      }
      //
      private static void ReadNode( XmlReader reader, XmlNodeType nodeType, string name ) {
         // A Read that returns false fails the test before the type and name are compared.
         Assert.True( reader.Read() );
         Assert.Equal( nodeType, reader.NodeType );
         Assert.Equal( name, reader.Name );
      }
      //
      private static void AssertAttribute( XmlReader reader, string name, string value ) {
         Assert.Equal( XmlNodeType.Attribute, reader.NodeType );
         Assert.Equal( name, reader.Name );
         Assert.Equal( value, reader.Value );
      }
      //
      [Fact]
      public void StreamsRowsWithoutHeaderLine() {
         // Without the header flag the first line is data too. The empty middle field of "1,,3"
         // must come back as an empty string, not as a missing attribute.
         XmlCsvReader reader = new XmlCsvReader( Csv( "a,b,c", "1,,3" ) );
         ReadNode( reader, XmlNodeType.Element, "csv" );
         Assert.Equal( 0, reader.Depth );
         ReadNode( reader, XmlNodeType.Element, "row" );
         Assert.Equal( 1, reader.Depth );
         Assert.Equal( 3, reader.AttributeCount );
         Assert.Equal( "a", reader[0] );
         Assert.Equal( "c", reader["col2"] );
         ReadNode( reader, XmlNodeType.EndElement, "row" );
         // An end element carries no attributes, even though the row it closes had three.
         Assert.Equal( 0, reader.AttributeCount );
         Assert.False( reader.MoveToFirstAttribute() );
         ReadNode( reader, XmlNodeType.Element, "row" );
         Assert.Equal( "", reader["col1"] );
         ReadNode( reader, XmlNodeType.EndElement, "row" );
         ReadNode( reader, XmlNodeType.EndElement, "csv" );
         Assert.Equal( 0, reader.AttributeCount );
         Assert.False( reader.MoveToFirstAttribute() );
         // EOF stays false on the closing csv node and turns true only after the next Read fails.
         Assert.False( reader.EOF );
         Assert.False( reader.Read() );
         Assert.True( reader.EOF );
         Assert.Equal( ReadState.EndOfFile, reader.ReadState );
      }
      //
      [Fact]
      public void HeaderLineNamesTheFields() {
         // The third line has one field more than the headers. That extra field falls back to the
         // generic name with its index, col2.
         XmlCsvReader reader = new XmlCsvReader( Csv( "name,age", "ann,30", "bob,41,x" ), true );
         Assert.True( reader.HasColumnHeaders );
         ReadNode( reader, XmlNodeType.Element, "csv" );
         ReadNode( reader, XmlNodeType.Element, "row" );
         Assert.Equal( "ann", reader["name"] );
         Assert.Equal( "30", reader["age"] );
         ReadNode( reader, XmlNodeType.EndElement, "row" );
         ReadNode( reader, XmlNodeType.Element, "row" );
         Assert.Equal( "bob", reader["name"] );
         Assert.Equal( "41", reader["age"] );
         Assert.Equal( "x", reader["col2"] );
         reader.Close();
         // An empty file read with headers still yields the csv start and end elements, with no
         // rows.
         reader = new XmlCsvReader( Csv(), true );
         ReadNode( reader, XmlNodeType.Element, "csv" );
         ReadNode( reader, XmlNodeType.EndElement, "csv" );
      }
      //
      [Fact]
      public void OwnNamesForRowsAndFields() {
         XmlCsvReader reader = new XmlCsvReader( Csv( "x,y" ) );
         // Both names are set before the first Read. The root stays "csv" while rows and field
         // prefixes change.
         reader.CsvRowName = "person";
         reader.CsvColumnPrefix = "f";
         ReadNode( reader, XmlNodeType.Element, "csv" );
         ReadNode( reader, XmlNodeType.Element, "person" );
         Assert.Equal( "x", reader["f0"] );
         Assert.Equal( "y", reader["f1"] );
         ReadNode( reader, XmlNodeType.EndElement, "person" );
      }
      //
      [Fact]
      public void HandsOnToXmlDocumentAndXmlWriter() {
         string path = Csv( "name,age", "ann,30", "bob,41" );
         XmlDocument document = new XmlDocument();
         // Disposing closes the reader after Load; the path is then read again from the start for
         // XmlWriter.
         using ( XmlCsvReader reader = new XmlCsvReader( path, true ) )
            document.Load( reader );
         Assert.Equal( PEOPLE, document.OuterXml );
         StringWriter text = new StringWriter();
         XmlWriterSettings settings = new XmlWriterSettings();
         settings.OmitXmlDeclaration = true;
         using ( XmlCsvReader reader = new XmlCsvReader( path, true ) )
         using ( XmlWriter writer = XmlWriter.Create( text, settings ) )
            writer.WriteNode( reader, true );
         Assert.Equal( PEOPLE, text.ToString() );
      }
      //
      [Fact]
      public void CloseEndsReading() {
         XmlCsvReader reader = new XmlCsvReader( Csv( "a" ) );
         reader.Read();
         reader.Close();
         Assert.Equal( ReadState.Closed, reader.ReadState );
         Assert.False( reader.Read() );
         XmlCsvReader other = new XmlCsvReader( m_path );
         // Disposing ends in the same Closed state as calling Close.
         using ( other )
            other.Read();
         Assert.Equal( ReadState.Closed, other.ReadState );
      }
      //
      [Fact]
      public void ReadsFieldValuesOnRow() {
         XmlCsvReader reader = new XmlCsvReader( Csv( "name,age", "ann,30" ), true );
         reader.Read();
         reader.Read();
         // On a row element, the indexer and GetAttribute read fields by position or name without
         // moving the reader. Unknown names give null, and the checks at the end show the reader
         // is still on the row.
         Assert.Equal( "ann", reader[0] );
         Assert.Equal( "ann", reader.GetAttribute( 0 ) );
         Assert.Equal( "30", reader["age"] );
         Assert.Equal( "30", reader.GetAttribute( "age" ) );
         Assert.Null( reader.GetAttribute( "nosuch" ) );
         Assert.Null( reader["nosuch"] );
         Assert.Equal( XmlNodeType.Element, reader.NodeType );
         Assert.Equal( "row", reader.Name );
      }
      //
      [Fact]
      public void WalksRowFields() {
         XmlCsvReader reader = new XmlCsvReader( Csv( "a,b,c" ) );
         reader.Read();
         // The root has no attributes. MoveToElement returns false because the reader is already
         // on an element.
         Assert.False( reader.MoveToFirstAttribute() );
         Assert.False( reader.MoveToElement() );
         Assert.Equal( "csv", reader.Name );
         reader.Read();
         Assert.True( reader.MoveToFirstAttribute() );
         AssertAttribute( reader, "col0", "a" );
         Assert.True( reader.MoveToNextAttribute() );
         AssertAttribute( reader, "col1", "b" );
         Assert.True( reader.MoveToNextAttribute() );
         AssertAttribute( reader, "col2", "c" );
         Assert.False( reader.MoveToNextAttribute() );
         reader.MoveToAttribute( 1 );
         AssertAttribute( reader, "col1", "b" );
         Assert.True( reader.MoveToAttribute( "col2" ) );
         // A failed move leaves the reader on the attribute it was on, col2.
         Assert.False( reader.MoveToAttribute( "nosuch" ) );
         AssertAttribute( reader, "col2", "c" );
         // ReadString returns the attribute's value and leaves the reader on that attribute, so
         // ReadAttributeValue can still step into its single Text node.
         Assert.Equal( "c", reader.ReadString() );
         Assert.True( reader.ReadAttributeValue() );
         Assert.Equal( XmlNodeType.Text, reader.NodeType );
         Assert.True( reader.HasValue );
         Assert.Equal( "c", reader.Value );
         Assert.False( reader.ReadAttributeValue() );
         Assert.True( reader.MoveToElement() );
         Assert.Equal( XmlNodeType.Element, reader.NodeType );
         Assert.Equal( "row", reader.Name );
         Assert.Equal( 1, reader.Depth );
         // This reader reports a null Value for the row element, not an empty string.
         Assert.Null( reader.Value );
      }
      //
      [Fact]
      public void ReadsOuterAndInnerXml() {
         string path = Csv( "a,b", "1,2" );
         XmlCsvReader reader = new XmlCsvReader( path );
         reader.Read();
         reader.Read();
         // ReadOuterXml returns the current row and moves the reader onto the next row element,
         // whose first field is "1".
         Assert.Equal( "<row col0=\"a\" col1=\"b\"></row>", reader.ReadOuterXml() );
         Assert.Equal( XmlNodeType.Element, reader.NodeType );
         Assert.Equal( "1", reader[0] );
         reader = new XmlCsvReader( path );
         reader.Read();
         // ReadInnerXml on the root returns all rows joined together.
         Assert.Equal( "<row col0=\"a\" col1=\"b\"></row><row col0=\"1\" col1=\"2\"></row>", reader.ReadInnerXml() );
      }
   }
}
