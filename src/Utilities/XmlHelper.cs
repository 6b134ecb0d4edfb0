/*
 * Loads an XML file once at construction and sets the text of a tag that must occur exactly once
 * anywhere below the root. Save then writes the edited tree to a new file.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Brimerel.Xcalibur.External.DataProcess.Utilities
{
    class XmlHelper
    {
        public XmlHelper(string xmlFile)
        {
            // XElement.Load throws if the file is missing or not well-formed XML.
            _content = XElement.Load(xmlFile);
        }

        public void SetOneTagIntValue(string tagName, int value)
        {
            SetOneTagValue(tagName, value);
        }

        public void SetOneTagStringValue(string tagName, string value)
        {
            SetOneTagValue(tagName, value);
        }

        public void Save(string outputXmlFile)
        {
            if (_content == null)
            {
                throw new InvalidOperationException("SetTagValue: no xml content");
            }

            // The loaded root is wrapped in a new document before saving, and an existing output
            // file is overwritten.
            var outputDocument = new XDocument(_content);
            outputDocument.Save(outputXmlFile);
        }

        private void SetOneTagValue(string tagName, object value)
        {
            if (_content == null)
            {
                throw new InvalidOperationException("SetTagValue: no xml content");
            }

            // The tag name converts to an XName with no namespace, so elements in a namespace are
            // not found.
            var items = _content.Descendants(tagName).ToList();

            // Zero or multiple matches throw before any element is changed.
            if (items.Count != 1)
            {
                throw new InvalidOperationException($"SetTagValue: number of tag found is not 1, tag {tagName}, count {items.Count}");
            }

            // SetValue replaces all of the element's content, child elements included, with the
            // value's text.
            items.First().SetValue(value);
        }

        private XElement _content;
    }
}
