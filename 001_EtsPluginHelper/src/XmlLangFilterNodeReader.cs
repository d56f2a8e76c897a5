namespace Ets.Plugin.Helper
{
	using System;
	using System.Xml;
	using System.Collections;
	using System.IO;

	/// <summary>
	/// XmlNodeReader that hides elements whose xml:lang is not among the requested languages.
	/// </summary>
	public class XmlLangFilterNodeReader : XmlNodeReader
	{
		private ArrayList xmlLangs = null;
		
		private XmlLangFilterNodeReader(XmlNode node, string[] xmLangsOfInterest)
			: base(node)
		{
			xmlLangs = new ArrayList(xmLangsOfInterest);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlLangFilterNodeReader"/> class.
		/// </summary>
		/// <param name="resFile">The res file.</param>
		/// <param name="xmlLang">The XML lang.</param>
		/// <returns></returns>
		public new static XmlReader Create(Stream resFile, string xmlLang)
		{
			if (string.IsNullOrEmpty(xmlLang))
			{
				// Checked before the stream so that a missing language is reported first.
				throw new ArgumentNullException("xmlLang Argument must be set and not empty");
			}
			if (null == resFile)
			{
				throw new ArgumentNullException("File content is missing!");
			}
			XmlDocument doc = new XmlDocument();
			// The whole document is loaded into memory; the reader walks the loaded DOM, not the
			// stream.
			doc.Load(resFile);
			return new XmlLangFilterNodeReader(doc, new string[]{xmlLang});
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlLangFilterNodeReader"/> class.
		/// </summary>
		/// <param name="filename">The filename.</param>
		/// <param name="xmLangsOfInterest">The xmlLangs of interest.</param>
		/// <returns></returns>
		public new static XmlReader Create(string filename, string[] xmLangsOfInterest)
		{
			if (null == xmLangsOfInterest)
			{
				// Only null is rejected here; an empty array hides every element that carries
				// xml:lang.
				throw new ArgumentNullException("xmLangsOfInterest Argument must be set and not empty");
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);
			return new XmlLangFilterNodeReader(doc, xmLangsOfInterest);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlLangFilterNodeReader"/> class.
		/// </summary>
		/// <param name="filename">The filename.</param>
		/// <param name="xmlLang">The XML lang.</param>
		/// <returns></returns>
		public new static XmlReader Create(string filename, string xmlLang)
		{
			if (string.IsNullOrEmpty(xmlLang))
			{
				throw new ArgumentNullException("xmlLang Argument must be set and not empty");
			}
			return XmlLangFilterNodeReader.Create(filename, new string[] { xmlLang });
		}

		/// <summary>
		/// Read the next node.
		/// </summary>
		/// <returns>True if the next node was read successfully; false if there are no more nodes to read.</returns>
		public override bool Read()
		{
			bool valid = base.Read();
			if (valid && this.NodeType == XmlNodeType.Element)
			{
				if (!string.IsNullOrEmpty(this.XmlLang))
				{
					// Elements with an xml:lang outside the list are dropped; elements without
					// xml:lang always pass.
					valid = xmlLangs.Contains(this.XmlLang);
					if (!valid)
					{
						// The rejected element's content and end tag are passed over first; the
						// recursion then checks the node that follows it.
						if (!this.IsEmptyElement)
						{
							int depth = this.Depth;
							while (base.Read() && this.Depth > depth) { }
						}
						valid = this.Read();
						if (!valid)
							this.Skip();
					}
				}
			}
			return valid;
		} 
	}
}
