/*
 * Contract exposing a settable parameterless Close callback.
 */
using System;

namespace Truck.Controls.Configuration.Interfaces
{
    public interface IMessagesViewModel
    {
        Action Close { get; set; }
    }
}
