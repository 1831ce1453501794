/*
 * Sends one driver request to the queue, either local or remote as chosen by the flag, and prints
 * the reply. Without an argument, the request is read from standard input until end of stream.
 */
using System;
using Zendeno;

namespace Print3dUtil.Commands
{
    internal static class ProcessRequest
    {
        public static void Run(CommandContext context, bool localRequest)
        {
            var request = context.SingleArgument;
            if (request == null)
            {
                Console.WriteLine("Enter a request:");
                request = Console.In.ReadToEnd();
            }
            var queue = context.Queue;
            Console.WriteLine(localRequest ? queue.ProcessLocalDriverRequest(request) : queue.ProcessRemoteDriverRequest(request));
        }
    }
}
