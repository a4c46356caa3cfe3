/*
 * Runs a length-prefixed JSON command loop over standard input and output while an Avalonia
 * application runs on the main thread. Main sets up logging and the PKCS#11 resolver, then starts
 * Avalonia with UIMain. UIMain launches ConsoleMainAsync on the thread pool and keeps the UI
 * running until that task ends. Each command is read as a 4-byte length plus UTF-8 JSON, executed
 * through Commands and answered in the same framing. The loop stops when input ends or a command
 * has KeepAlive false, and on Windows a read can also be abandoned when Util.TryReadCancellation
 * reports a request newer than the start.
 */
using Avalonia;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Reflection;
using Melsano.WebPkiCore.Gui;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Newtonsoft.Json;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPkiCore
{
    class Program
    {
        /// <summary>
        /// ConsoleMainAsync sets this on the worker task: 0 on success, 1 after a caught error.
        /// Main returns it once UIMain has waited for that task.
        /// </summary>
        static int returnCode;
        readonly Melsano.WebPkiCore.Api.Commands commands;

        public Program()
        {
            commands = new Api.Commands();
            // Captured so checkForCancellationAsync ignores cancellation requests stamped before
            // this instance was created.
            startRunDate = DateTimeOffset.Now;
        }

        static int Main(string[] args)
        {
            Logger.Info("Started: " + String.Join("; ", args));

            Logger.SetPkiLogger();
            Util.SetupPkcs11LibResolver();

            BuildAvaloniaApp().Start(UIMain, args);

            return returnCode;
        }

        static void UIMain(Avalonia.Application app, string[] args)
        {
            // The command loop runs off the UI thread so that app.Run below can own the main
            // thread.
            var task = Task.Run(() => ConsoleMainAsync(args));

            var cts = new CancellationTokenSource();
            // However the task ends, success or fault, the token is cancelled, which makes app.Run
            // return.
            task.ContinueWith(_ =>
            {
                cts.Cancel();
            });

            app.Run(cts.Token);
            task.Wait(); // this line makes sure that exceptions from the task aren't swallowed
        }

        static async Task ConsoleMainAsync(string[] args)
        {
            try
            {
                // On macOS, starting with no arguments shows the About window instead of reading
                // commands.
                if (args.Length == 0 && PlatformUtil.Platform == Platforms.Mac)
                {
                    await Melsano.WebPkiCore.Api.UserInterface.ShowAboutAsync();
                }
                else
                {
                    await new Program().workAsync();
                }

                returnCode = 0;
            }
            catch (Exception ex)
            {
                Logger.Error("Fatal error: " + ex);
                returnCode = 1;
            }
        }

        async Task workAsync()
        {
            using var stdin = Console.OpenStandardInput();
            using var stdout = Console.OpenStandardOutput();

            CommandMessage command;
            // A null command means stdin ended or closed partway through a message, and the loop
            // ends normally.
            while ((command = await readCommandAsync(stdin)) != null)
            {
                var result = await process(command);

                await writeResultAsync(stdout, result);

                // Without KeepAlive only one command is served per process.
                if (!command.KeepAlive)
                {
                    break;
                }
            }
        }

        async Task<CommandMessage> readCommandAsync(Stream stdin)
        {
            // BitConverter reads the prefix in the machine's byte order. For example, bytes 10 00
            // 00 00 on a little-endian host give a 16-byte command.
            var lenBuffer = await readAsync(stdin, 4);

            if (lenBuffer == null) return null;

            var commandLen = BitConverter.ToInt32(lenBuffer, 0);

            // Zero or negative lengths throw. ConsoleMainAsync logs that as a fatal error and sets
            // return code 1.
            if (commandLen <= 0)
            {
                throw new Exception("Command length must be a positive number, received " + commandLen);
            }

            var commandBuffer = await readAsync(stdin, commandLen);

            if (commandBuffer == null) return null;

            var commandJson = Encoding.UTF8.GetString(commandBuffer, 0, commandLen);
            Logger.Trace("Command received: " + commandJson);

            CommandMessage commandMessage;
            try
            {
                commandMessage = JsonConvert.DeserializeObject<CommandMessage>(commandJson);
            }
            catch (Exception exc)
            {
                // Thrown outside process, so a malformed command is not answered; it ends the loop
                // with return code 1.
                throw new WebPkiException("Failed to decode the command message", exc, ErrorCodes.DeserializationError);
            }

            return commandMessage;
        }

        async Task<byte[]> readAsync(Stream stream, int count)
        {
            byte[] buffer;

            // Windows reads go through the cancellation-aware path; other platforms read directly
            // from the stream.
            if (PlatformUtil.Platform == Platforms.Windows)
                buffer = readChekingCancellation(stream, count);
            else 
                buffer = await simpleReadAsync(stream, count);

            return buffer;
        }

        async Task<byte[]> simpleReadAsync(Stream stream, int count)
        {
            var buffer = new byte[count];

            var offset = 0;
            int read;
            // Each read asks only for the bytes still missing and places them after those already
            // received.
            while ((read = await stream.ReadAsync(buffer, offset, count)) > 0)
            {
                offset += read;
                count -= read;
                if (count == 0)
                    return buffer;
            }

            // Reached when the stream reports its end before count bytes arrived; the partial data
            // is dropped.
            return null;
        }

        byte[] readChekingCancellation(Stream stream, int count) {
            var buffer = new byte[count];
            byte[] result = null;

            var offset = 0;
            // Shared with checkForCancellationAsync. Cancelling it stops that poller and makes
            // WaitAny below throw OperationCanceledException.
            var cts = new CancellationTokenSource();

            // Check for cancellation request
            checkForCancellationAsync(cts);

            do {
                int read = 0;
                // The read runs as its own task so that the wait can be interrupted by the token,
                // not only by arriving data.
                var readTaks = Task.Run(async () => {
                    return read = await stream.ReadAsync(buffer, offset, count);
                });

                var tasks = new Task<int>[] { readTaks };
                // If a cancellation request is found first, WaitAny throws
                // OperationCanceledException. It propagates to ConsoleMainAsync and the program
                // ends with return code 1.
                Task.WaitAny(tasks, cts.Token);

                // A zero read means stdin was closed, so the poller is stopped and null signals
                // end of input.
                if (read > 0) {
                    offset += read;
                    count -= read;
                }
                else {
                    // ExtensionInterface stdin closed
                    cts.Cancel();
                    return null;
                }

            } while (count > 0); // More data to be read

            result = buffer;
            // Stops the poller started for this read once all requested bytes are in.
            cts.Cancel();
            return result;
        }

        async Task writeResultAsync(Stream stdout, CommandResult result)
        {
            string jsonStr;
            try
            {
                jsonStr = result.ToJson();
                Logger.Trace("Result: " + jsonStr);
            }
            catch (Exception ex)
            {
                Logger.Error("An error has occurred while trying to serialize the command response: " + ex);
                // Built by hand so that the caller still gets a failure tied to its RequestId when
                // serialization throws.
                jsonStr = "{ \"success\": false, \"requestId\": \"" + result.RequestId + "\", \"exception\": { \"message\": \"An error has occurred while trying to serialize the command response.\", \"complete\": \"An error has occurred while trying to serialize the command response.\" } }";
            }


            var encodedResult = Encoding.UTF8.GetBytes(jsonStr);

            // The limit is 1,048,572 bytes, so with the 4-byte prefix a message fits in 1 MiB. A
            // larger result is replaced by a small failure that points to a stored copy.
            if (encodedResult.Length > resultMaxLength)
            {
                encodedResult = Encoding.UTF8.GetBytes(getCommandMaxLengthException(result).ToJson());
            }

            // The length prefix uses the same machine byte order that readCommandAsync expects.
            await stdout.WriteAsync(BitConverter.GetBytes(encodedResult.Length), 0, 4);
            await stdout.WriteAsync(encodedResult, 0, encodedResult.Length);
            await stdout.FlushAsync();
        }

        async Task<CommandResult> process(CommandMessage commandMessage)
        {

            // Success starts false, so any exception leaves a failed result that still carries the
            // request's id.
            var result = new CommandResult()
            {
                RequestId = commandMessage.RequestId,
                Success = false
            };

            try
            {
                result.Response = await commands.Execute(commandMessage);
                result.Success = true;
            }
            catch (TargetInvocationException ex)
            {
                // A failure raised inside the invoked command arrives wrapped in
                // TargetInvocationException. The inner exception is logged and reported so the
                // caller sees the actual cause.
                Logger.Error($"An error has occurred while processing a command: {ex.InnerException}");
                result.Exception = ExceptionModel.Create(ex.InnerException);
            }
            catch (Exception ex)
            {
                Logger.Error($"An error has occurred while processing a command: {ex}");
                result.Exception = ExceptionModel.Create(ex);
            }

            return result;
        }

        private async Task checkForCancellationAsync(CancellationTokenSource cts)
        {
            // Only used on Windows
            if (PlatformUtil.Platform == Platforms.Windows)
            {
                // Polls about every 4 seconds until the token is cancelled, either here or by
                // readChekingCancellation after its read completes or input ends.
                while (!cts.IsCancellationRequested)
                {
                    DateTimeOffset cancellationRequestTime;
                    if (Util.TryReadCancellation(out cancellationRequestTime)            // Cancellation exists 
                            && cancellationRequestTime > startRunDate                    // And is newer than app start
                            && cancellationRequestTime <= DateTimeOffset.Now             // And cancellation time is not a future value (just to prevent errors)
                        )
                    {
                        Logger.Info("Got cancellation request. Exit");
                        // Cancelling here interrupts the pending WaitAny in
                        // readChekingCancellation and ends this loop on its next check.
                        cts.Cancel();
                    }

                    try
                    {
                        // Cancelling the token ends the delay with an exception that is ignored,
                        // so the loop re-checks the flag and exits at once.
                        await Task.Delay(TimeSpan.FromSeconds(4), cts.Token);
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Maximum length of a result message (1MB minus the length prefix)
        /// </summary> 
        static readonly int resultMaxLength = 1024 * 1024 - /* Leaving 4 bytes reserved for stream size */4;

        /// <summary>
        /// The date and time when the app started
        /// </summary>
        private readonly DateTimeOffset startRunDate;
        /// <summary>
        /// Store the response as under a StreamId, so it can be consumed by the Gui component. 
        /// </summary>
        /// <returns>A CommandResult containing data about where you can find the response</returns>
        private CommandResult getCommandMaxLengthException(CommandResult result)
        {
            // These stay null and 0 when the response failed, was empty or could not be stored, so
            // the caller then gets only the error.
            string streamId = null;
            int bufferedResponseLength = 0;

            try
            {
                if (result.Success && result.Response != null)
                {
                    var originalResponseJson = result.Response.ToJson();
                    // Commands keeps the full response JSON under the returned id, so it can be
                    // fetched separately instead of through this channel.
                    streamId = commands.StoreBufferedResponse(originalResponseJson);
                    // Counts characters of the JSON string, not its UTF-8 bytes.
                    bufferedResponseLength = originalResponseJson?.Length ?? 0;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error storing buffered response: {ex}");
            }

            // Always reported as a failure with code io_error, even when the original command
            // succeeded. StreamId tells the caller where the full response is held.
            var newResult = new CommandResult()
            {
                Success = false,
                RequestId = result.RequestId,
                StreamId = streamId,
                StreamLength = bufferedResponseLength,
                Exception = new ExceptionModel()
                {
                    Message = "Native response exceeded maximum length.",
                    Complete = "Native response exceeded maximum length.",
                    Origin = "native",
                    Code = "io_error"
                }
            };

            return newResult;
        }

        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>().UsePlatformDetect();
    }
}
