/*
 * Reads a file's whole contents into Text on construction and keeps its path and extension so an
 * editor view can show and format it.
 */
using System.IO;

namespace Soltemex.DroidBuilder
{
    public class TextEditorViewModel: ViewModelBase
    {
        #region Private Fields
        private string text;
        private string fileName;
        private string textFormat;
        #endregion

        #region Ctor
        public TextEditorViewModel(string fileName): base(false, false, false)
        {
            FileName = fileName;
            // Includes the leading dot: "build.prop" gives ".prop", and a name with no extension
            // gives an empty string.
            TextFormat = Path.GetExtension(fileName);
            Text = File.ReadAllText(fileName);
        }
        #endregion

        #region Properties
        public string Text { get { return text; } set { text = value; } }

        public string FileName { get { return fileName; } private set { fileName = value; } }

        public string TextFormat { get { return textFormat; } private set { textFormat = value; } }
        #endregion
    }
}
