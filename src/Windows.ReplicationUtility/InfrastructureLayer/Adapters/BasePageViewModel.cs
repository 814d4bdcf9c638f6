/*
 * Base view model for wizard pages. Each page links to the page after it, forming the chain that
 * GetPages walks. The empty virtual hooks are overridden by page view models that need to react to
 * navigation, activation or deactivation.
 */
namespace Windows.ReplicationUtility.InfrastructureLayer.Adapters
{
    public abstract class BasePageViewModel : BaseViewModel
    {
	    private IPage _nextPage;

    	internal IPage NextPage
        {
            get { return _nextPage; }
            set { _nextPage = value; }
        }

        protected BasePageViewModel(IPage nextPage = null)
        {
            _nextPage = nextPage;
        }
        
        public virtual void OnBackPage()
        {
        }

        public virtual void OnNextPage()
        {
        }

        public virtual void OnFinishPage(MainViewModel mainViewModel)
        {
        }

        public virtual void OnCancelPage()
        {
        }

        public virtual void OnActivatePage(MainViewModel mainViewModel)
        {
        }

        public virtual void OnDeactivatePage()
        {
        }
    }
}
