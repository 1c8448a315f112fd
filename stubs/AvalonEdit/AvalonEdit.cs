// Stand-in for the ICSharpCode.AvalonEdit library, which NuGet does not serve here. It holds only
// what DroidBuilder uses: TextEditor is a plain text box that shows and edits the text, folding
// keeps the folded line ranges without drawing them, and highlighting only names its definition.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// A text editor control.
    /// </summary>
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            Document = new TextDocument();
            TextArea = new TextArea(Document);
            AcceptsReturn = true;
            AcceptsTab = true;
            FontFamily = new FontFamily("Consolas");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public TextArea TextArea { get; private set; }

        public TextDocument Document { get; private set; }

        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            Document.Text = Text;
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            TextArea.OnTextEntered(e);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// The text of an editor.
    /// </summary>
    public class TextDocument
    {
        public string Text { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// The editing area of an editor.
    /// </summary>
    public class TextArea : System.Windows.DependencyObject
    {
        public TextArea(TextDocument document)
        {
            Document = document;
        }

        /// <summary>
        /// Raised after text is typed.
        /// </summary>
        public event TextCompositionEventHandler TextEntered;

        public TextDocument Document { get; private set; }

        internal void OnTextEntered(TextCompositionEventArgs e)
        {
            TextCompositionEventHandler handler = TextEntered;
            if (null != handler)
            {
                handler(this, e);
            }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// Keeps the foldings of a text area, each as its first and last line.
    /// </summary>
    public class FoldingManager
    {
        private FoldingManager()
        {
            Foldings = new List<Tuple<int, int>>();
        }

        public IList<Tuple<int, int>> Foldings { get; internal set; }

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager();
        }
    }

    /// <summary>
    /// Works out the foldings of a document.
    /// </summary>
    public abstract class AbstractFoldingStrategy
    {
        public abstract void UpdateFoldings(FoldingManager manager, TextDocument document);
    }

    /// <summary>
    /// Folds every XML element that spans more than one line. A document that does not parse
    /// keeps its earlier foldings.
    /// </summary>
    public class XmlFoldingStrategy : AbstractFoldingStrategy
    {
        public override void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            List<Tuple<int, int>> foldings = new List<Tuple<int, int>>();
            Stack<int> startLines = new Stack<int>();
            try
            {
                using (XmlTextReader reader = new XmlTextReader(new StringReader(document.Text ?? string.Empty)))
                {
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                        {
                            startLines.Push(reader.LineNumber);
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            int startLine = startLines.Pop();
                            if (reader.LineNumber > startLine)
                            {
                                foldings.Add(Tuple.Create(startLine, reader.LineNumber));
                            }
                        }
                    }
                }
            }
            catch (XmlException)
            {
                return;
            }
            manager.Foldings = foldings;
        }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>
    /// A named highlighting definition.
    /// </summary>
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    /// <summary>
    /// Hands out highlighting definitions by name.
    /// </summary>
    public class HighlightingManager
    {
        private static readonly HighlightingManager instance = new HighlightingManager();

        public static HighlightingManager Instance { get { return instance; } }

        public IHighlightingDefinition GetDefinition(string name)
        {
            return new HighlightingDefinition(name);
        }

        private class HighlightingDefinition : IHighlightingDefinition
        {
            public HighlightingDefinition(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }
        }
    }
}
