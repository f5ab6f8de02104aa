/*
 * Loads the XML file at FilePath and finds every element named Element in namespace Ns anywhere in
 * the document. When the element's current value equals Text, ignoring case, it replaces that
 * value, which is the value of Attribute when one is given and the element's whole text content
 * otherwise. The changed document is then saved to DestinationFile, or back over FilePath when
 * DestinationFile is left at ".". Execute does all the work and reports success through its return
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
namespace MsBuild.General
{
    using System.Xml.Linq;

    public class XmlFindReplace : Task
    {
        private string filePath = string.Empty;
        private string element = string.Empty;
        private string attribute = string.Empty;
        private string ns= string.Empty;
        private string text = string.Empty;
        private string replaceText = string.Empty;
        /// <summary>
        /// "." means write the result back to the input file.
        /// </summary>
        private string destinationFile = ".";

        [Required]
        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
            }
        }

        [Required]
        public string Ns
        {
            get { return ns; }
            set
            {
                ns = value;
            }
        }

        [Required]
        public string Element
        {
            get { return element; }
            set
            {
                element = value;
            }
        }

        /// <summary>
        /// Optional; when empty, the element's text is matched and replaced instead of an
        /// attribute.
        /// </summary>
        public string Attribute
        {
            get { return attribute; }
            set
            {
                attribute = value;
            }
        }

        [Required]
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
            }
        }

        [Required]
        public string ReplaceText
        {
            get { return replaceText; }
            set
            {
                replaceText = value;
            }
        }

        public string DestinationFile
        {
            get { return destinationFile; }
            set
            {
                destinationFile = value;
            }
        }

		#region overrides
		public override bool Execute()
		{
			try
			{
                FileInfo fileInfo = new FileInfo(filePath);
                Log.LogMessage("Reading data from " + fileInfo.FullName);
                TextReader tr = new StreamReader(fileInfo.FullName);

                XDocument xml = XDocument.Load(System.Xml.XmlReader.Create(tr));
                // The reader is closed before any writing starts, which lets the output go to the
                // same path as the input.
                tr.Close();
                tr.Dispose();
                // An empty Ns converts to the empty namespace, so elements without a namespace are
                // matched.
                XNamespace xn = ns;
                IEnumerable<XElement> items = from e in xml.Descendants(xn + element) select e;
                foreach (var i in items)
                {
                    if (!string.IsNullOrEmpty(attribute))
                    {
                        // An element lacking the attribute yields null here, which does not
                        // compare equal to a non-null Text, so that element is left unchanged.
                        string val = (string)i.Attribute(attribute);

                        if (string.Compare(val, text, true) == 0)
                        {
                            Log.LogMessage("Replacing " + i.Attribute(attribute).Value + " with " + replaceText);
                            i.Attribute(attribute).Value = replaceText;
                        }
                    }else
                    {
                        // Value is the concatenated text of the element and all its descendants;
                        // assigning it replaces any child elements with plain text.
                        if (string.Compare(i.Value, text, true) == 0)
                        {
                            Log.LogMessage("Replacing " + i.Value + " with " + replaceText);
                            i.Value = replaceText;
                        }
                    }

                }
                if (string.Compare(destinationFile,".") ==0)
                {
                    // This overwrites the field, so after this line the task holds FilePath as its
                    // destination.
                    destinationFile = filePath;
                }
                fileInfo = new FileInfo(destinationFile);
                Log.LogMessage("Writing data to " + fileInfo.FullName);
                TextWriter txtWriter = new StreamWriter(fileInfo.FullName);

                xml.Save(txtWriter);
                txtWriter.Close();
                txtWriter.Dispose();
                return true;
			}
			catch (Exception ex)
			{
				// Failures while loading, matching or saving are logged as a build error and make
				// the task return false; an error before Save leaves the destination file
				// untouched.
				Log.LogErrorFromException(ex);
				return false;
			}
		}
		#endregion
    }
}
