/*
 * A templated search box that switches its single button between search and clear by trading the
 * opacity of two images. Whichever image is shown (opacity 1) decides what a button press does. A
 * search trims the text, remembers it and raises OnSearch with it. A clear empties the box and
 * raises OnSearch with an empty string. The template parts are read only in OnApplyTemplate, so
 * the handlers, ClearText and SetText depend on that having run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Classes
{
    public class SearchBox : Control
    {
        #region Private Properties
        private Button _btnSearch;
        private TextBox _txtSearchBox;
        private TextBlock _txtbHint;
        private Image _imgSearchIcon;
        private Image _imgSearchDelete;
        #endregion

        #region Events
        public delegate void OnSearchDelegate(string searchKeyword);
        public event OnSearchDelegate OnSearch;
        #endregion

        #region Public Methods
        public void ClearText()
        {
            FireSearchEvent(SearchEventType.Clear);
        }
        public void SetText(string pstrSearchText)
        {
            this._txtSearchBox.Text = pstrSearchText;
        }
        #endregion

        /// <summary>
        /// Text of the last search that fired, or empty after a clear; TextChanged compares the box
        /// against it.
        /// </summary>
        private string _lastSearchText = string.Empty;

        public SearchBox()
        {
            // Makes the theme's default style for SearchBox apply, which is where the PART_
            // elements come from.
            this.DefaultStyleKey = typeof(SearchBox);
            this.IsTabStop = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is looked up separately and a missing one leaves its field null; the
            // handlers below use these fields without null checks.
            if (GetTemplateChild("PART_TexBox") != null)
            {
                _txtSearchBox = GetTemplateChild("PART_TexBox") as TextBox;
                _txtSearchBox.GotFocus += new RoutedEventHandler(_txtSearch_GotFocus);
                _txtSearchBox.LostFocus += new RoutedEventHandler(_txtSearch_LostFocus);
                _txtSearchBox.KeyDown += new KeyEventHandler(_txtSearch_KeyDown);
                _txtSearchBox.TextChanged += new TextChangedEventHandler(_txtSearch_TextChanged);
            }

            if (GetTemplateChild("PART_Button") != null)
            {
                _btnSearch = GetTemplateChild("PART_Button") as Button;
                _btnSearch.Click += new RoutedEventHandler(_btnSearch_Click);
            }

            if (GetTemplateChild("PART_TextBlock") != null)
            {
                _txtbHint = GetTemplateChild("PART_TextBlock") as TextBlock;
            }

            if (GetTemplateChild("PART_imgSearch") != null)
            {
                _imgSearchIcon = GetTemplateChild("PART_imgSearch") as Image;
            }

            if (GetTemplateChild("PART_imgSearchDelete") != null)
            {
                _imgSearchDelete = GetTemplateChild("PART_imgSearchDelete") as Image;
            }
        }

        /// <summary>
        /// Example: after searching "abc" the delete image shows; typing "abcd" differs, so the
        /// search icon returns; editing back to "abc" keeps the icon, because the swap back needs
        /// the delete image to be showing already. Emptying the box after a search fires a clear.
        /// </summary>
        void _txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_txtSearchBox.Text.Length == 0)
            {
                if (_lastSearchText != string.Empty)
                    FireSearchEvent(SearchEventType.Clear);
            }
            else
            {
                if (_imgSearchDelete.Opacity == 1)
                {
                    if (_lastSearchText == _txtSearchBox.Text)
                    {
                        _imgSearchDelete.Opacity = 1;
                        _imgSearchIcon.Opacity = 0;
                    }
                    else
                    {
                        _imgSearchDelete.Opacity = 0;
                        _imgSearchIcon.Opacity = 1;
                    }
                }
            }
        }

        /// <summary>
        /// The button runs a search while the icon is visible and a clear while the delete image is
        /// visible.
        /// </summary>
        void _btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (_imgSearchIcon.Opacity == 1)
                FireSearchEvent(SearchEventType.Search);
            else
                FireSearchEvent(SearchEventType.Clear);
        }

        void _txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                FireSearchEvent(SearchEventType.Search);
        }

        /// <summary>
        /// Clear always raises OnSearch, and Search raises it only if the trimmed text is
        /// non-empty. Example: after a search for "abc", searching "   " trims the box to "". The
        /// resulting TextChanged sees a non-empty last search and fires a clear, so OnSearch gets
        /// "".
        /// </summary>
        private void FireSearchEvent(SearchEventType eventType)
        {
            bool bFireSearchEvent = false;

            switch (eventType)
            {
                case SearchEventType.Clear:
                    _imgSearchDelete.Opacity = 0;
                    _imgSearchIcon.Opacity = 1;
                    // The last search is reset before the text is emptied, so the TextChanged
                    // raised by emptying sees no prior search and does not clear again.
                    _lastSearchText = string.Empty;
                    _txtSearchBox.Text = string.Empty;
                    bFireSearchEvent = true;
                    break;
                case SearchEventType.Search:
                    _txtSearchBox.Text = _txtSearchBox.Text.Trim();
                    // Puts the caret at the end, because trimming replaces the text.
                    _txtSearchBox.SelectionStart = _txtSearchBox.Text.Length;
                    if (_txtSearchBox.Text != string.Empty)
                    {
                        _imgSearchDelete.Opacity = 1;
                        _imgSearchIcon.Opacity = 0;
                        _lastSearchText = _txtSearchBox.Text;
                        bFireSearchEvent = true;
                    }
                    break;
            }

            if (bFireSearchEvent && this.OnSearch != null)
            {
                // Raised synchronously with the box's text after the changes above, which is empty
                // for a clear.
                OnSearch(_txtSearchBox.Text);
            }
        }

        void _txtSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            // The hint returns on losing focus only if the text is blank after trimming; gaining
            // focus always hides it.
            if (_txtSearchBox.Text.Trim().Length == 0)
                _txtbHint.Visibility = Visibility.Visible;
            else
                _txtbHint.Visibility = Visibility.Collapsed;
        }

        void _txtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            _txtbHint.Visibility = Visibility.Collapsed;
        }

        #region Enums
        enum SearchEventType
        {
            Clear,
            Search
        };
        #endregion
    }
}
