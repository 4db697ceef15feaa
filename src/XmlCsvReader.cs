using System;
using System.Xml;
using System.Collections.Specialized;
using System.IO;

namespace FendeBex.CS {
   public class XmlCsvReader : XmlReader {
      // private variables
      private const string ROOT = "csv";
      //
      // context - exposed via properties
      private StreamReader m_fileStream = null;
      // -- these are all XmlReader properties that must be set
      protected ReadState m_readState = ReadState.Initial;   // Gets the read state of the reader.
      protected string m_fileName;
      protected NameValueCollection m_tokenValues = null;
      protected string[] m_headerValues = null;
      protected bool m_hasColumnHeaders = false;
      protected int m_currentAttributeIndex = -1;
      //
      protected string m_currentLine = "";
      // -- current node properties
      protected bool m_isRoot = true;
      protected bool m_mustCloseRow = false;
      protected bool m_mustCloseDocument = false;
      protected string m_parentNode = "";
      protected int m_depth = 0;
      protected string m_name = "";
      protected XmlNodeType m_nodeType = XmlNodeType.None;
      protected string m_value = null;
      //
      // public members
      public string CsvRowName = "row";
      /// <summary>
      /// Column names become the prefix followed by a zero-based index, for example "col0".
      /// </summary>
      public string CsvColumnPrefix = "col";
      //-- constructors
      public XmlCsvReader( string filename ) {
         // default behavior - assume no columns defined
         InitializeClass( filename, false );
      }
      public XmlCsvReader( string filename, Boolean hasColumnHeaders ) {
         InitializeClass( filename, hasColumnHeaders );
      }
      //
      private void InitializeClass( string filename, Boolean hasColumnHeaders ) {
         m_hasColumnHeaders = hasColumnHeaders;
         m_fileName = filename;
         // The file is opened at construction and stays open until Close. A missing file throws
         // here.
         m_fileStream = new StreamReader( m_fileName );
         m_readState = ReadState.Initial;
         m_tokenValues = new NameValueCollection();
         m_currentAttributeIndex = -1;
         m_currentLine = "";
         m_isRoot = true;
      }
      //
      public bool HasColumnHeaders {
         get { return m_hasColumnHeaders; }
      }
      // these properties are from XmlTextReader
      public override string Name {
         get { return m_name; }
      }
      //
      public override string LocalName {
         get { return Name; }
      }
      //
      public override bool IsEmptyElement {
         // Rows always produce an explicit end element, so no element is ever reported as empty.
         get { return false; }  // doesn't ever return empty elements
      }
      //
      public override XmlNodeType NodeType {
         get { return m_nodeType; }
      }
      //
      public override ReadState ReadState {
         get { return m_readState; }  // Gets the read state of the reader.
      }
      //
      public override bool IsDefault {
         get { return false; }
      }
      //
      public override int AttributeCount {
         // The count comes from the last data line read; end elements have no attributes.
         get { return ( m_nodeType == XmlNodeType.EndElement ) ? 0 : m_tokenValues.Count; }    // Gets the number of attributes on the current node.
      }
      //
      public override bool EOF {
         // Gets a value indicating whether the reader is positioned at the end of the stream.
         get { return ( m_readState == ReadState.EndOfFile ); }
      }
      //
      public override string this[ int i ] {
         // Gets the value of the attribute with the specified index.
         get { return m_tokenValues[i]; }
      }
      //
      public override string this[ string name ] {
         // Gets the value of the attribute with the specified LocalName.
         get { return m_tokenValues[name]; }
      }
      //
      public override int Depth {
         //  Gets the depth of the current node in the XML element stack.
         get {
            // Depth is 0 for the root, 1 for rows and 2 for attribute text. Outside the
            // Interactive state it is -1.
            if ( m_readState == ReadState.Interactive ) return m_depth;
            else return -1;
         }
      }
      //
      public override Boolean HasValue {
         get {
            // Attribute nodes and the text node entered through ReadAttributeValue report a value.
            if ( m_readState == ReadState.Interactive ) return ( m_nodeType == XmlNodeType.Attribute || m_nodeType == XmlNodeType.Text );
            else return false;
         }
      }
      //
      public override string Value {
         // Gets the text value of the current node.
         get { return m_value; }
      }
      //
      // these properties have no meaning in the context of this reader, 
      // but must be present for XmlTextReader compatibility
      public override string NamespaceURI {
         get { return ""; }
      }
      //
      public override char QuoteChar {
         get { return '"'; }
      }
      //
      public override string XmlLang {
         get { return ""; }
      }
      //
      public override XmlSpace XmlSpace {
         get { return XmlSpace.None; }
      }
      //
      public override string BaseURI {
         get { return m_fileName; }
      }
      //
      public override string Prefix {
         get { return ""; }
      }
      //
      public override string this[ string name, string namespaceURI ] {
         get {
            throw new NotImplementedException();
         }
      }
      //
      public override XmlNameTable NameTable {
         get {
            throw new NotImplementedException();
         }
      }
      // these are the overridden methods
      public override bool Read() {
         string[] tokens;
         // on first read, read the text and prime the pump
         if ( m_readState == ReadState.Initial ) {
            // handle header lines
            if ( m_hasColumnHeaders == true ) {
               // The first line is taken as the header only when the constructor asked for it.
               // An empty file has no header line and gives an empty root.
               m_headerValues = ( m_fileStream.ReadLine() ?? "" ).Split( new char[] { ',' } );
            }
            // create the root node
            SetupRootNode();
            // hence we have a readable node
            m_readState = ReadState.Interactive;
            return true;
         } else if ( m_readState != ReadState.Interactive )
            return false;  // Returns false to indicate that there are no more nodes to read.
         //
         if ( m_mustCloseRow ) {
            SetupEndElement();
            return true;  // Returns true to indicate that the node was successfully read.
         }

         // The root end element was returned on the previous call. Only this later call moves to
         // EndOfFile, so EOF stays false while the caller is still positioned on </csv>.
         if ( m_mustCloseDocument == true ) {
            m_readState = ReadState.EndOfFile;
            return false;
         }
         // read the next element;
         m_currentLine = m_fileStream.ReadLine();
         // At end of input the reader returns one last node, the root end element. It returns true
         // rather than false so that callers see the closing </csv>.
         if ( m_currentLine != null )
            m_readState = ReadState.Interactive;
         else {
            SetupEndRootNode();
            return true;
         }
         // clear the token list
         m_tokenValues.Clear();
         // split the line
         tokens = m_currentLine.Split( new char[] { ',' } );
         // handle custom token labels
         string columnName = "";
         // Each value becomes an attribute. With headers, the i-th value is named by the i-th
         // header field. Without headers it is named by the prefix plus its position, so "a,b"
         // gives col0="a" col1="b". Fields past the end of the header line are named by the
         // prefix too.
         for ( int i = 0; i < tokens.Length; i++ ) {
            if ( m_hasColumnHeaders == true && i < m_headerValues.Length )
               columnName = m_headerValues[i];
            else
               columnName = CsvColumnPrefix + i.ToString();
            // NameValueCollection merges values that share a key into one comma-joined entry. So a
            // duplicated header name leaves AttributeCount lower than the number of fields.
            m_tokenValues.Add( columnName, tokens[i] );
         }
         // create an element node  out of this
         SetupElement();
         //
         return true;  // Returns true to indicate that the node was successfully read.
      }
      //
      private void SetupRootNode() {
         m_isRoot = true;
         m_mustCloseRow = false;
         m_mustCloseDocument = false;
         m_name = ROOT;
         m_nodeType = XmlNodeType.Element;
         m_depth = 0;
         m_value = null;
      }
      //
      private void SetupEndRootNode() {
         m_isRoot = false;
         m_mustCloseRow = false;
         m_mustCloseDocument = true;
         m_name = ROOT;
         m_nodeType = XmlNodeType.EndElement;
         m_depth = 0;
         m_value = null;
      }
      //
      private void SetupElement() {
         m_isRoot = false;
         m_mustCloseRow = true;
         m_mustCloseDocument = false;
         m_name = CsvRowName;
         m_nodeType = XmlNodeType.Element;
         // The attribute cursor is reset for the new row so that attribute moves start from the
         // beginning.
         m_currentAttributeIndex = -1;
         m_depth = 1;
         m_value = null;
      }
      //
      private void SetupEndElement() {
         m_isRoot = false;
         m_mustCloseRow = false;
         m_mustCloseDocument = false;
         m_name = CsvRowName;
         m_nodeType = XmlNodeType.EndElement;
         m_depth = 1;
         m_value = null;
      }
      //
      private void SetupAttribute() {
         m_nodeType = XmlNodeType.Attribute;
         // The element name is remembered only on the first move into the attributes.
         // MoveToElement can then restore it, and later moves between attributes do not overwrite
         // it.
         if ( m_parentNode == "" )
            m_parentNode = m_name;
         // The attribute name and value are both taken by position from m_tokenValues.
         // m_currentAttributeIndex must already lie between 0 and Count - 1.
         m_name = m_tokenValues.Keys[ m_currentAttributeIndex ];
         m_value = m_tokenValues[ m_currentAttributeIndex ];
      }
      //
      public override void Close() {
         // The stream is closed first, and the state is then set to Closed so that Read returns
         // false from then on.
         m_fileStream.Close();
         m_readState = ReadState.Closed;
      }
      //
      public override bool MoveToFirstAttribute() {
         // Moves to the first attribute within the current node.
         if ( AttributeCount == 0 )
            return false;
         m_currentAttributeIndex = 0;
         SetupAttribute();
         return true;
      }
      //
      public override bool MoveToNextAttribute() {
         // Moves to the next attribute within the current node.
         if ( m_currentAttributeIndex >= AttributeCount - 1 )
            return false;
         else
            m_currentAttributeIndex++;
         SetupAttribute();
         return true;
      }
      //
      public override bool ReadAttributeValue() {
         // Parses the attribute value into one or more attribute nodes.
         if ( m_nodeType == XmlNodeType.Attribute ) {
            // The attribute value is exposed as one text node one level deeper. A second call
            // returns false because the node type is no longer Attribute.
            m_nodeType = XmlNodeType.Text;
            m_depth = 2;
            return true;
         } else
            return false;
      }
      //
      public override string GetAttribute( int i ) {
         // Gets the value of the attribute with the specified index.
         return m_tokenValues[ i ];
      }
      //
      public override string GetAttribute( string name ) {
         // Gets the value of the attribute with the specified LocalName, or null.
         return m_tokenValues[ name ];
      }
      //
      public override void MoveToAttribute( int i ) {
         // Moves to the attribute specified i.
         m_currentAttributeIndex = i;
         SetupAttribute();
      }
      //
      public override Boolean MoveToAttribute( string name ) {
         // Moves to the attribute with the specified name.
         for ( int i = 0; i < AttributeCount; i++ )
            if ( m_tokenValues.Keys[ i ] == name ) {
               m_currentAttributeIndex = i;
               SetupAttribute();
               return true;
            }
         return false;
      }
      //
      public override Boolean MoveToElement() {
         // Moves to the element that contains the current attribute node; elsewhere it stays put.
         if ( m_nodeType != XmlNodeType.Attribute && m_nodeType != XmlNodeType.Text )
            return false;
         m_currentAttributeIndex = -1;
         m_nodeType = XmlNodeType.Element;
         m_depth = 1;
         m_value = null;
         // This restores the name that SetupAttribute saved. It then clears the saved name so the
         // next entry into the attributes records it again.
         m_name = m_parentNode;
         m_parentNode = "";
         return true;
      }
      //
      public override string ReadInnerXml() {
         return base.ReadInnerXml();         // Gets all the XML markup inside this element.
      }
      //
      public override string ReadOuterXml() {
         return base.ReadOuterXml();         // Gets the current node and all its contents, including markup.
      }
      //
      public override string ReadString() {
         return Value;    // Reads the contents of an element as a string.
      }
      //
      // these members are overridden but wouldn't be useful to a CSV
      public override string GetAttribute( string name, string namespaceURI ) {
         throw new NotImplementedException();
      }
      //
      public override string LookupNamespace( string prefix ) {
         throw new NotImplementedException();
      }
      //
      public override Boolean MoveToAttribute( string name, string ns ) {
         throw new NotImplementedException();
      }
      //
      public override void ResolveEntity() {
         throw new NotImplementedException();
      }
   }
}
