/*
 * Keeps a WPF TextBox to digits only, removing every other character after each text change but
 * leaving the text alone during IME composition. Handlers for composition start and end toggle
 * imeMode. When composition ends, the filter is queued on the Dispatcher so it runs once the
 * committed text is in Text. Because the filter sets Text itself, the inOnTextChanged flag makes
 * the resulting nested change return early.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;

namespace Cometan
{
    // 数字入力専用の拡張TextBox
    public class TextBoxEx : TextBox
    {
        public delegate void CompositionCompleteDelegate();


        private bool imeMode = false;
        private bool inOnTextChanged = false;

        //IME変換の開始時
        private void TextBoxEx_PreviewTextInputStart(
            object sender, TextCompositionEventArgs e)
        {
            imeMode = true;
        }

        //変換の完了時
        private void TextBoxEx_PreviewTextInput(
            object sender, TextCompositionEventArgs e)
        {
            imeMode = false;
            // The filter is deferred because PreviewTextInput fires before the composed text is
            // inserted; running it now would see the old text.
            Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new CompositionCompleteDelegate(CompositionComplete));
        }

        private void CompositionComplete()
        {
            OnTextChanged();
        }

        private void OnTextChanged()
        {
            //再入を抑止する
            inOnTextChanged = true;
            if (Text != null && Text.Length > 0)
            {
                //数字以外を削除する
                string text = System.Text.RegularExpressions.Regex.Replace(Text, @"[^0-9]", "",
                    System.Text.RegularExpressions.RegexOptions.Compiled);

                if (!text.Equals(Text))
                {
                    //数字以外が削除された場合のみ
                    int selstrt = SelectionStart;
                    int oldlen = Text.Length;
                    int newlen = text.Length;
                    // The caret moves back by the number of removed characters and is clamped at
                    // 0: "12a3" with the caret at 3 becomes "123" with the caret at 2.
                    int pos = selstrt - (oldlen - newlen);

                    Text = text;
                    SelectionStart = pos < 0 ? 0 : pos;
                }
            }
            inOnTextChanged = false;
        }

        //テキストチェンジイベントのオーバーライド
        protected override void OnTextChanged(
            TextChangedEventArgs e)
        {
            if (inOnTextChanged == true)
            {
                // The nested change raised by the filter's own Text assignment returns here
                // without reaching base.OnTextChanged, so TextChanged listeners see only the outer
                // event, by which time Text is already filtered.
                return;
            }

            if (imeMode == false)
            {
                OnTextChanged();
            }
            base.OnTextChanged(e);
        }

        //イベントを受ける
        public TextBoxEx()
        {
            TextCompositionManager.AddPreviewTextInputStartHandler(
                this, new TextCompositionEventHandler(TextBoxEx_PreviewTextInputStart));
            TextCompositionManager.AddPreviewTextInputHandler(
                this, new TextCompositionEventHandler(TextBoxEx_PreviewTextInput));
        }


    }

}
