/*
 * Contract exposing two settable callbacks, one taking a string and one taking nothing.
 */
using System;

namespace Truck.Controls.Configuration.Interfaces
{
    public interface ICheckUpdatesWindowViewModel
    {
        Action<string> UpdateAction { get; set; }
        Action CloseAction { get; set; }
    }
}
