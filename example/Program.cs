// Plays the Forguncy server's part: runs a page's command list against the in-memory stand-in server and
// prints what each command gave back, then the server's state and tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Forguncy.StandIn;
using GrapeCity.Forguncy.Commands;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Example
{
    class State
    {
        public InMemoryUserService Server { get; set; } = new InMemoryUserService();
        public Dictionary<string, List<Dictionary<string, object>>> Tables { get; set; } = new Dictionary<string, List<Dictionary<string, object>>>();
        public List<Command> Commands { get; set; } = new List<Command>();
    }

    static class Program
    {
        static async Task Main(string[] args)
        {
            // TypeNameHandling.Auto lets a "$type" entry in the JSON choose the concrete command
            // class for each item in the List<Command>, since the list's declared element type is
            // only the base Command.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(args[0]), settings);
            // One context is built here and every command in the list runs against it, in list
            // order.
            var context = new InMemoryServerContext(state.Server, new InMemoryDataAccess(state.Tables));

            foreach (var command in state.Commands)
            {
                string result;
                try
                {
                    // If a command does not implement the async server-side interface, this cast
                    // throws InvalidCastException.
                    var executeResult = await ((ICommandExecutableInServerSideAsync)command).ExecuteAsync(context);
                    result = $"ErrCode {executeResult.ErrCode} {executeResult.Message}";
                }
                catch (Exception e)
                {
                    // Any exception, including a failed cast, is reported as "refused", and the
                    // loop goes on to the next command.
                    result = $"refused: {e.Message}";
                }
                Console.WriteLine($"{command}: {result}");
            }

            // StringEnumConverter writes enum values as their names; SignedIn shows
            // context.Context after the last command has run.
            Console.WriteLine(JsonConvert.SerializeObject(new { state.Server, SignedIn = context.Context, state.Tables }, Formatting.Indented, new StringEnumConverter()));
        }
    }
}
