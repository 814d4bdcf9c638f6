/*
 * Loads rich text from a stream into a RichTextBox through one shared instance, then indents every
 * paragraph by seven pixels on both sides.
 */
using System.IO;
using System.Windows.Forms;

namespace Windows.ReplicationUtility.InfrastructureLayer.Details
{
    sealed internal class RichTextBoxFileLoader
    {
        private static readonly RichTextBoxFileLoader _instance = new RichTextBoxFileLoader();

        private RichTextBoxFileLoader() { }

        public static RichTextBoxFileLoader Instance
        {
            get { return _instance; }
        }

        internal void Load(Stream stream, RichTextBox richTextBox)
        {
            richTextBox.LoadFile(stream, RichTextBoxStreamType.RichText);
            richTextBox.SelectAll();
            richTextBox.SelectionIndent = 7;
            richTextBox.SelectionRightIndent = 7;
            // Clears the select-all so no text stays highlighted after loading.
            richTextBox.SelectionLength = 0;
        }
    }
}
