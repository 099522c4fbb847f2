/*
 * Keeps named parameter values as child elements under one "Params" root of an in-memory XML
 * document. Construction builds an empty document, and saving a value replaces any elements with
 * that name. Reading takes the last matching element's text. Loading swaps in a document read from
 * a file, and flushing writes it back as indented UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace com.bratanix
{
    /// <summary>
  /// Base Class for exportable params via XLINQ
  /// </summary>
   public abstract class XDOMExportableParamsBase: ExportableParamsBase
   {
       protected XDocument xdoc;
       protected XElement xroot;
       const string PARAMS_STR = "Params";


       protected XDOMExportableParamsBase(string key)
        : this(true, key) { }

       System.Text.UTF8Encoding NoBOMUTF8 = null;

       protected XDOMExportableParamsBase(bool localmachine, string key)
         : base(localmachine, key)
       {
         

           // Builds the empty document so xroot exists before any value is saved or read.
           PrepareXml();
       }

    

       protected sealed override void PrepareXml()
       {
           xdoc = new XDocument()
           {
               Declaration = new XDeclaration("1.0", null, null)
           };

           xroot = new XElement(PARAMS_STR);
           xdoc.Add(xroot);
       }


       protected override void SaveValueXml(string valname, object o)
       {

           // Every element with this name is removed first, so at most one remains; a null value
           // just deletes the entry.
           IEnumerable<XElement> elements = xroot.Elements(valname);

           foreach (XElement xe in elements)
           {
               xe.Remove();
           }

          
           if (o != null)
           {
               xroot.Add(new XElement(valname, o.ToString()));
           }

       }


       protected override string LoadStringXml(string val_name, object def)
       {

           IEnumerable<XElement> elements = xroot.Elements(val_name);
           string result = null;
           StringBuilder sb = new StringBuilder();

           // Only the last element with the name is read, and only its direct text nodes are
           // joined; a missing element yields no nodes.
           foreach (XNode n in elements.LastOrDefault()?.Nodes() ?? Enumerable.Empty<XNode>())
           {
               if (n.NodeType == System.Xml.XmlNodeType.Text)
                   sb.Append(((XText)n).Value);
           }

           if (sb.Length > 0)
               result=sb.ToString().Trim();

           // Whitespace-only text trims to empty, so def.ToString() is returned, or null when def
           // is null.
           if (!string.IsNullOrEmpty(result))
               return result;
           else if (def == null)
               return null;
           else
               return def.ToString();
        
       }

       protected override bool LoadXml(string xmlfile)
       {
           bool ret = false;

           try
           {
               xdoc = XDocument.Load(xmlfile);
               // Throws when no Params root exists; the catch then resets to an empty document and
               // returns false.
               xroot = xdoc.Elements(PARAMS_STR).Last();
               ret = true;
           }
           catch
           {
               PrepareXml();
           }


           return ret;
       }

       protected override bool FlushXml(string xmlfile)
       {
           bool ret = false;

           try
           {
               // Created once and reused; false means no byte order mark is written.
               if (NoBOMUTF8 == null)
                   NoBOMUTF8 = new UTF8Encoding(false);

               using (XmlTextWriter xwriter = new XmlTextWriter(xmlfile, NoBOMUTF8))
               {
                   xwriter.Formatting = Formatting.Indented;
                   xdoc.WriteTo(xwriter);
               }
               // Any exception while writing is swallowed, so callers see only a false return.
               ret = true;
           }
           catch
           {
           }

           return ret;

       }



      
   }
}
