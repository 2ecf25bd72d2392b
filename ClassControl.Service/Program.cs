// Start of ClassControl.Service: launches the given program with its argument in the active user's session.
using ClassControl.Service.Agent;
using System;

namespace ClassControl.Service
{
    internal static class Program
    {
        /// <summary>
        /// Usage: ClassControl.Service &lt;program path&gt; [argument]
        /// Returns 0 when an agent was started, 1 otherwise.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: ClassControl.Service <program path> [argument]");
                return 1;
            }

            string childProcName = args[0];
            string arg = args.Length > 1 ? args[1] : string.Empty;

            ICreateProcessAsUserWrapper wrapper = new CreateProcessAsUserWrapper();
            uint agentId = wrapper.LaunchChildProcess(childProcName, arg);

            Console.WriteLine(agentId != 0 ? $"AgentId = {agentId}" : "AgentId = 0 (no agent started)");
            return agentId != 0 ? 0 : 1;
        }
    }
}
