/*
 * WriteFileByScpService sets ProgressCurrentValue as a 0–100 percentage during uploads.
 */
namespace ReplicationUtilite.ApplicationLayer;

public interface IMainPresenter
{
    bool NextButtonEnabled { get; set; }
    int ProgressCurrentValue { get; set; }
    int ProgressMaxValue { get; set; }
    bool FinishButtonEnabled { get; set; }
}
