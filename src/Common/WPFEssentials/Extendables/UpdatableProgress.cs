/*
 * A progress report for ProgressableObject. A positive UpdatableTotalCount gives a determinate
 * bar; zero or less gives a spinner.
 */
namespace Alreto.Common.WPFEssentials.Extendables
{
    public class UpdatableProgress
    {
        public string UpdatableName
        {
            get; set;
        }

        public string StatusMessage
        {
            get; set;
        }
        public int UpdatableTotalCount
        {
            get; set;
        }
        public int UpdatablesDone
        {
            get; set;
        }
    }
}
