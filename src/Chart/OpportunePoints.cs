/*
 * Observable list of opportunity markers that notifies bindings of changes.
 */
using System.Collections.ObjectModel;

namespace ETFArbitragingWindow.Chart
{
    public class OpportunePoints : ObservableCollection<OpportuneItem>
    {
    }
}
