/*
 * Provides WPF attached properties that let XAML bind text into an AvalonEdit editor and choose a
 * format by file extension. For ".xml", setting the format installs XML highlighting and folding.
 * The folding manager and strategy are stored as read-only attached properties on the editor's
 * TextArea. Every later typed character, and every new bound text value, refolds the document
 * through those stored objects. For any other format, the shared refold handler finds no strategy
 * and does nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Soltemex.DroidBuilder.Extensions {
  public static class TextEditorExtension {
    /// <summary>
    /// The binding is one-way: nothing here writes the editor's edits back into this property.
    /// </summary>
    public static readonly DependencyProperty BindableTextProperty = DependencyProperty.RegisterAttached("BindableText", typeof(string), typeof(TextEditorExtension), new PropertyMetadata( null, OnBindableTextChanged ) );
    public static readonly DependencyProperty TextFormatProperty = DependencyProperty.RegisterAttached("TextFormat", typeof(string), typeof(TextEditorExtension), new PropertyMetadata(null, OnTextFormatChanged));

    public static string GetBindableText( DependencyObject obj ) {
      return (string)obj.GetValue( BindableTextProperty );
    }

    public static void SetBindableText( DependencyObject obj, string value ) {
      obj.SetValue( BindableTextProperty, value );
    }

    private static void OnBindableTextChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e ) {
      TextEditor editor = sender as TextEditor;
      string value = GetBindableText( sender );
      // A null value leaves the editor's current text unchanged.
      if( null == editor || null == value )
        return;
      editor.Text = value;
      // Text that arrives after the format is folded at once, not only after typing.
      OnTextAreaTextEntered( editor.TextArea, null );
    }

    public static string GetTextFormat( DependencyObject obj ) {
      return (string)obj.GetValue( TextFormatProperty );
    }

    public static void SetTextFormat( DependencyObject obj, string value ) {
      obj.SetValue( TextFormatProperty, value );
    }

    private static void OnTextFormatChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e ) {
      TextEditor editor = sender as TextEditor;
      string value = GetTextFormat( sender );
      if( null == editor || null == value )
        return;

      TextArea textArea = editor.TextArea;
      // The handler is attached for every format, including ones that never install folding.
      textArea.TextEntered += OnTextAreaTextEntered;
      // The match ignores case, so ".XML" also selects XML handling.
      switch( value.ToLowerInvariant() )
      {
        case ".xml":
          // Setup runs only while the editor has no highlighting yet, so an editor that already
          // has any highlighting set gets no folding.
          if( null == editor.SyntaxHighlighting )
          {
            editor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition( "XML" );
            FoldingManager manager = FoldingManager.Install( textArea );
            XmlFoldingStrategy strategy = new XmlFoldingStrategy();
            SetFoldingManager( textArea, manager );
            SetFoldingStrategy( textArea, strategy );
            // The initial fold covers text that is already present, since the TextEntered handler
            // waits for typing.
            strategy.UpdateFoldings( manager, editor.Document );
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Registered read-only so that only this class, through the private setter, can attach a
    /// strategy.
    /// </summary>
    private static readonly DependencyPropertyKey FoldingStrategyPropertyKey = DependencyProperty.RegisterAttachedReadOnly("FoldingStrategy", typeof(AbstractFoldingStrategy), typeof(TextEditorExtension), new PropertyMetadata(null));
    private static readonly DependencyProperty FoldingStrategyProperty = FoldingStrategyPropertyKey.DependencyProperty;
    public static AbstractFoldingStrategy GetFoldingStrategy( DependencyObject obj ) {
      return (AbstractFoldingStrategy)obj.GetValue( FoldingStrategyProperty );
    }
    private static void SetFoldingStrategy( DependencyObject obj, AbstractFoldingStrategy value ) {
      obj.SetValue( FoldingStrategyPropertyKey, value );
    }

    private static readonly DependencyPropertyKey FoldingManagerPropertyKey = DependencyProperty.RegisterAttachedReadOnly("FoldingManager", typeof(FoldingManager), typeof(TextEditorExtension), new PropertyMetadata(null));
    private static readonly DependencyProperty FoldingManagerProperty = FoldingManagerPropertyKey.DependencyProperty;
    public static FoldingManager GetFoldingManager( DependencyObject obj ) {
      return (FoldingManager)obj.GetValue( FoldingManagerProperty );
    }
    private static void SetFoldingManager( DependencyObject obj, FoldingManager value ) {
      obj.SetValue( FoldingManagerPropertyKey, value );
    }

    /// <summary>
    /// Called both from typing and directly with null event arguments. It looks up state on the
    /// TextArea, not the editor, because that is where the format handler stores it.
    /// </summary>
    private static void OnTextAreaTextEntered( object sender, TextCompositionEventArgs e ) {
      var textArea = sender as TextArea;
      if( null == textArea )
        return;
      AbstractFoldingStrategy strategy = GetFoldingStrategy( textArea );
      FoldingManager manager = GetFoldingManager( textArea );
      if( null == strategy || null == manager )
        return;
      strategy.UpdateFoldings( manager, textArea.Document );
    }
  }
}
