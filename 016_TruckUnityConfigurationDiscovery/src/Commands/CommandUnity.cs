/*
 * Process-wide registry of live discovery commands, with each list guarded by its SyncRoot.
 * Removal is deferred: Remove only records the command, and the recorded ones are taken out of the
 * main list at the start of the next ForEach, before the action runs on what remains.
 */
using System;
using System.Linq;
using Torbetor.Discovery;
using Truck.Unity.Configuration.Data;

namespace Truck.Unity.Configuration.Discovery.Commands
{
    internal class CommandUnity
    {
        internal static CommandUnity Instance = new CommandUnity();

        private readonly SyncListTruck<CommandBase> _comands;
        private readonly SyncListTruck<CommandBase> _removeComands;

        private CommandUnity()
        {
            _comands = new SyncListTruck<CommandBase>();
            _removeComands = new SyncListTruck<CommandBase>();
        }

        internal void Add(CommandBase command)
        {
            lock (_comands.SyncRoot)
            {
                _comands.Add(command);
            }
        }

        internal void Remove(CommandBase command)
        {
            lock (_removeComands.SyncRoot)
            {
                _removeComands.Add(command);
            }
        }

        internal void ForEach(Action<CommandBase> action)
        {
            lock (_comands.SyncRoot)
            {
                // Pending removals are applied first, so the action never sees a command that has
                // already disposed itself.
                Remove();
                _comands.ForEach(action);
            }
        }

        private void Remove()
        {
            lock (_removeComands.SyncRoot)
            {
                _removeComands.ForEach(item => _comands.Remove(item));
            }
        }

        internal bool CheckAddDeviceByIP(DiscoverySignatureDto deviceDto)
        {
            lock (_comands.SyncRoot)
            {
                // True when any registered ReachCommand targets an IP that appears on one of the
                // device's NICs.
                return _comands.OfType<ReachCommand>().Any(reachCommand => deviceDto.Host.NICs.Any(item => item.IPAddress.Equals(reachCommand.IpAddress)));
            }
        }

        internal void Dispose()
        {
            lock (_removeComands.SyncRoot)
            {
                _removeComands.Clear();
            }

            lock (_comands.SyncRoot)
            {
                _comands.Clear();
            }
        }
    }
}
