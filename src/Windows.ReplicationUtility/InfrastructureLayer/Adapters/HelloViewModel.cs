/*
 * View model of an introductory wizard page. On activation it replaces the main caption with a
 * bold, unindented heading and an indented body, both formatted with the device name from the
 * resources repository, and then enables the Next button. It also hands out the algorithm
 * description stream from that repository.
 */
using System.IO;
using ReplicationUtilite;
using Windows.ReplicationUtility.Properties;

namespace Windows.ReplicationUtility.InfrastructureLayer.Adapters
{
    internal sealed class HelloViewModel : BasePageViewModel
    {
        private readonly IResourcesRepository _resourceLoader;

        public HelloViewModel(IResourcesRepository resourceLoader, IPage nextPage = null) : base(nextPage)
        {
            _resourceLoader = resourceLoader;
        }

        public override void OnActivatePage(MainViewModel mainViewModel)
        {
            base.OnActivatePage(mainViewModel);
            string deviceName = _resourceLoader.GetDeviceName();
            // Clearing first keeps repeated activations from adding the texts again.
            mainViewModel.ClearCaptionText();
            mainViewModel.CurrentCaptionIndent = 0;
            mainViewModel.CurrentCaptionFont = mainViewModel.BoldFont;
            mainViewModel.AddCaptionText(string.Format(Resources.String15, deviceName) + System.Environment.NewLine);
            mainViewModel.CurrentCaptionIndent = 20;
            mainViewModel.CurrentCaptionFont = System.Drawing.SystemFonts.CaptionFont;
            mainViewModel.AddCaptionText(string.Format(Resources.String16, deviceName));
            mainViewModel.NextButtonEnabled = true;
        }

        internal Stream LoadAlgorithmDescription() { return _resourceLoader.GetAlgorithmDescription(); }
    }
}
