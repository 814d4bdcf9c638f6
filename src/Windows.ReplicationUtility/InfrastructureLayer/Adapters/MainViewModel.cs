/*
 * Drives a page wizard. MainViewModel keeps the current page and a stack of visited pages, and
 * forwards Next, Back, Finish and Cancel to the page's view model in a fixed order. Caption,
 * progress and button state are exposed as properties that raise change notifications. The view
 * listens to events for caption text added or cleared, message box requests and form closing.
 * Pages report progress and show messages by calling back into this object as IMainPresenter, and
 * MessageBoxEventArgs carries each message request to the view and the chosen DialogResult back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Forms = System.Windows.Forms;
using System.Windows.Forms;
using ReplicationUtilite.ApplicationLayer;

namespace Windows.ReplicationUtility.InfrastructureLayer.Adapters
{
    public sealed class MainViewModel : BaseViewModel, IMainPresenter, IDisposable
    {
        public event EventHandler FormClosing;
        public event Action<object, string> CaptionTextAdded;
        public event EventHandler CaptionTextCleared;        
        public event EventHandler<MessageBoxEventArgs> MessageBoxShowing;        
        

        /// <summary>
        /// Holds the pages left through Next and popped by Back; its count alone decides whether
        /// Back is enabled.
        /// </summary>
        private readonly Stack<IPage> _stackPages;
        private bool _progressVisibled;
        private int _progressCurrentValue;
        /// <summary>
        /// Upper bound used to clamp ProgressCurrentValue; it starts at 100.
        /// </summary>
        private int _progressMaxValue = 100;
        private readonly Font _boldFont;
        private Font _currentFont;
        private Color _currentCaptionColor;
        private int _currentCaptionIndent;
        private readonly IPage _firstPage;
        private IPage _currentPage;
        private bool _disposed;
        /// <summary>
        /// Both button flags are stored inverted, so their default value of false means the button
        /// is enabled.
        /// </summary>
        private bool _nextButtonDisabled;
        private bool _finishButtonDisabled;

        public int CurrentCaptionIndent
        {
            get { return _currentCaptionIndent; }
            set
            {
                _currentCaptionIndent = value;
                OnPropertyChanged(()=>CurrentCaptionIndent);
            }
        }

        public Color CurrentCaptionColor
        {
            get { return _currentCaptionColor; }
            set
            {
                _currentCaptionColor = value;
                OnPropertyChanged(()=>CurrentCaptionColor);
            }
        }

        public Font CurrentCaptionFont
        {
            get { return _currentFont; }
            set
            {
                _currentFont = value;
                OnPropertyChanged(()=>CurrentCaptionFont);
            }
        }

        public Font BoldFont
        {
            get { return _boldFont; }
        }

        /// <summary>
        /// The equality check sees the raw value before clamping. With a maximum of 100, setting
        /// 150 stores 100; setting 150 again still passes the check and raises the notification
        /// again.
        /// </summary>
        public int ProgressCurrentValue
        {
            get { return _progressCurrentValue; }
            set
            {
                if (_progressCurrentValue == value) return;
                _progressCurrentValue = Math.Min(_progressMaxValue, value);
                OnPropertyChanged(()=>ProgressCurrentValue);
            }
        }

        public int ProgressMaxValue
        {
            get { return _progressMaxValue; }
            set
            {
                if (_progressMaxValue == value) return;
                _progressMaxValue = value;
                OnPropertyChanged(()=>ProgressMaxValue);
            }
        }

        public bool ProgressVisibled
        {
            get { return _progressVisibled; }
            set
            {
                _progressVisibled = value;
                OnPropertyChanged(() => ProgressVisibled);
            }
        }

        public Forms.Control CurrentPage
        {
            get { return (Forms.Control)_currentPage; }
        }

        public bool NextButtonEnabled
        {
            // Enabled only if the button has not been switched off and the current page has a next
            // page.
            get { return !_nextButtonDisabled && _currentPage != null && _currentPage.ViewModel.NextPage != null; }
            set
            {
                if (_nextButtonDisabled == !value) return;
                _nextButtonDisabled = !value;
                OnPropertyChanged(() => NextButtonEnabled);
            }
        }

        public bool BackButtonEnabled
        {
            get { return _stackPages.Count > 0; }
        }

        public bool FinishButtonEnabled
        {
            get { return !_finishButtonDisabled; }
            set
            {
                _finishButtonDisabled = !value;
                OnPropertyChanged(() => FinishButtonEnabled);
            }
        }

        /// <summary>
        /// Finish is offered on the last page, meaning one with no next page.
        /// </summary>
        public bool FinishButtonVisibled
        {
            get { return _currentPage == null || _currentPage.ViewModel.NextPage == null; }
        }

        /// <summary>
        /// The first page becomes current here, but it is not activated until Initialize is called.
        /// </summary>
        internal MainViewModel(IPage firstPage, Font boldFont)
        {
            if (firstPage == null) throw new ArgumentNullException("firstPage");

            _stackPages = new Stack<IPage>();
            _boldFont = boldFont;
            _firstPage = firstPage;
            _currentPage = _firstPage;
        }

        internal void Initialize()
        {
            _currentPage.ViewModel.OnActivatePage(this);
        }

        /// <summary>
        /// The leaving page gets OnNextPage and OnDeactivatePage and is pushed onto the stack. The
        /// next page is then activated, and only after that does it become current, just before the
        /// change notification.
        /// </summary>
        internal void OnNext()
        {
            var nextPage = _currentPage.ViewModel.NextPage;
            if (nextPage == null) return;
            _currentPage.ViewModel.OnNextPage();
            _currentPage.ViewModel.OnDeactivatePage();
            _stackPages.Push(_currentPage);

            nextPage.ViewModel.OnActivatePage(this);
            _currentPage = nextPage;
            OnPropertyChanged(() => CurrentPage);
        }

        /// <summary>
        /// Mirror of OnNext: it does nothing when the stack is empty. Otherwise it notifies and
        /// deactivates the current page, then reactivates the popped one.
        /// </summary>
        internal void OnBack()
        {
            if (_stackPages.Count == 0) return;
            _currentPage.ViewModel.OnBackPage();
            _currentPage.ViewModel.OnDeactivatePage();
            var lastPage = _stackPages.Pop();
            lastPage.ViewModel.OnActivatePage(this);
            _currentPage = lastPage;
            OnPropertyChanged(() => CurrentPage);
        }

        /// <summary>
        /// Closing after a finish is left to the page, which calls CloseForm; the form argument is
        /// not used here.
        /// </summary>
        internal void OnFinish(Form mainForm)
        {
            _currentPage.ViewModel.OnFinishPage(this);
        }

        /// <summary>
        /// The page is told to cancel before the form is closed.
        /// </summary>
        internal void OnCancel(Form mainForm)
        {
            _currentPage.ViewModel.OnCancelPage();
            mainForm.Close();
        }

        /// <summary>
        /// A subscriber is required, otherwise InvalidOperationException is thrown. The handler
        /// shows the box and writes the choice into Result, which stays DialogResult.None if the
        /// handler does not set it.
        /// </summary>
        internal DialogResult ShowMessageBox(string content, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            var handler = MessageBoxShowing;
            if (handler == null) throw new InvalidOperationException();

            var args = new MessageBoxEventArgs { Content = content, MessageBoxButtons =buttons, Icon = icon };
            handler(this, args);
            return args.Result;
        }

        /// <summary>
        /// With no subscribers, the caption calls do nothing.
        /// </summary>
        internal void AddCaptionText(string text)
        {
            var handler = CaptionTextAdded;
            if(handler!=null) handler(this, text);
        }

        internal void ClearCaptionText()
        {
            var handler = CaptionTextCleared;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        internal void CloseForm()
        {
            var handler = FormClosing;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disposes whatever GetPages returns for the first page, once only; later calls return
        /// early.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;

            _firstPage.GetPages().Dispose();

            _disposed = true;
        }
    }

    [Serializable]
    public sealed class MessageBoxEventArgs : EventArgs
    {
        private string _content;
        private MessageBoxButtons _messageBoxButtons;
        private MessageBoxIcon _icon;
        private DialogResult _result;

        public DialogResult Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }

        public MessageBoxButtons MessageBoxButtons
        {
            get { return _messageBoxButtons; }
            set { _messageBoxButtons = value; }
        }

        public MessageBoxIcon Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }
    }
}
