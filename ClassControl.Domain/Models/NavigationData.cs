/*
 * Pairs a navigation state with an optional untyped payload; Data stays null when none is passed.
 */
using ClassControl.Domain.Enums;

namespace ClassControl.Domain.Models
{
    public class NavigationData
    {
        public NavigationData(NavigationState state, object? data = null)
        {
            State = state;
            Data = data;
        }

        public NavigationState State { get; set; }
        public object? Data { get; set; }
    }
}
