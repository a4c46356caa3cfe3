/*
 * Runs a native messaging host that reads length-prefixed UTF-8 JSON commands from standard input
 * and writes length-prefixed JSON results to standard output. Main stores product settings in
 * Config and opens a per-user registry key, then work loops through read, process and write. It
 * stops at end of input, at cancellation, or after the first request that does not ask to stay
 * alive. While a read is waiting, a timestamp in a cancel file can end the session. Results too
 * large to send are stored through Commands, and a stream id is returned in their place.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Melsano.WebPki.CommonApi;
using Melsano.WebPKI.API;
using static Melsano.WebPKI.API.Util;

namespace WebPKIForChromeWin
{
    class Program
    {
        /// <summary>
        /// Upper bound, in bytes, on an encoded result. Larger results are replaced by a max-length
        /// error result.
        /// </summary>
        static readonly int resultMaxLength = 1048572;

        Commands commands;

        /// <summary>
        /// Taken at construction so that only cancel timestamps written after this instance started
        /// count.
        /// </summary>
        DateTimeOffset startDate;

        [STAThread]
        static int Main(string[] args)
        {
            // The handler only logs. It does not stop the runtime from terminating.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Config.ProductName = BuildConfig.ProductName;
            Config.AppRegKey = Registry.CurrentUser.CreateSubKey($"Software\\{BuildConfig.VendorName}\\{BuildConfig.ProductDisplayName}");
            Config.ProductDisplayName = BuildConfig.ProductDisplayName;

            Log($"Application started (v{BuildConfig.Version}): {string.Join("; ", args)}");

            try
            {
                // Exit code is 0 when the loop ends normally and 1 when an exception escapes it.
                // An escaping exception can be a truncated header or an undecodable command.
                new Program().work();
                return 0;
            }
            catch (Exception e)
            {
                Log($"Fatal error: {e}");
                return 1;
            }
        }

        public Program()
        {
            commands = new Commands(BuildConfig.Version);
            startDate = DateTimeOffset.Now;
        }

        void work()
        {
            using (var stdin = Console.OpenStandardInput())
            using (var stdout = Console.OpenStandardOutput())
            {
                CommandMessage request;
                while ((request = read(stdin)) != null)
                {
                    var result = process(request);
                    write(stdout, result);
                    // A missing or false KeepAlive ends the session after a single response.
                    if (!request.KeepAlive)
                    {
                        break;
                    }
                }
            }
        }

        bool checkCancellationRequested()
        {
            // With no cancel file there is nothing to cancel.
            if (!File.Exists(Config.CancelFilePath))
            {
                return false;
            }
            var cancelString = File.ReadAllText(Config.CancelFilePath, System.Text.Encoding.ASCII);
            DateTimeOffset cancel;
            if (!DateTimeOffset.TryParse(cancelString, out cancel))
            {
                Log("Could not parse cancel string: {0}", cancelString);
                return false;
            }
            // A file holding a time at or before startDate is stale, so it does not cancel this
            // session.
            return cancel > startDate;
        }

        CommandMessage read(Stream stdin)
        {
            // acceptLess allows a clean end of input here. For example, 0 bytes gives an empty
            // array and a normal stop, while 2 bytes gives a truncated header and an error.
            var header = readCheckingForCancellation(stdin, 4, true);
            if (header == null || header.Length == 0)
            {
                return null;
            }
            if (header.Length < 4)
            {
                // can't send a response, since we can't know the requestId
                throw new WebPkiException("Unexpected end of message reached while reading command length", ErrorCodes.io_error);
            }
            // The length prefix is read in this machine's byte order, the same order write uses
            // for its prefix.
            var length = BitConverter.ToInt32(header, 0);
            if (length == 0)
            {
                throw new Exception($"Command length must be a positive number, received {length}");
            }
            // The body must arrive in full. An end of stream partway through throws instead of
            // returning fewer bytes.
            var message = readCheckingForCancellation(stdin, length, false);
            if (message == null)
            {
                // Null here means cancellation, which ends the loop the same way end of input
                // does.
                return null;
            }
            var str = System.Text.Encoding.UTF8.GetString(message, 0, length);
            Trace("Command received: {0}", str);
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<CommandMessage>(str);
            }
            catch (Exception e)
            {
                throw new WebPkiException("Failed to decode the command message", e, ErrorCodes.syntax_error);
            }
        }

        /// <summary>
        /// Returns the filled buffer, null on cancellation, or the bytes read so far when the
        /// stream ends and acceptLess is true. Otherwise an early end throws.
        /// </summary>
        byte[] readCheckingForCancellation(Stream stream, int count, bool acceptLess)
        {
            var buffer = new byte[count];
            var cancelationRequested = false;
            var endOfStream = false;
            var bytesRead = 0;
            while (!cancelationRequested && !endOfStream && bytesRead < count)
            {
                // The read is asynchronous so that this thread can poll for cancellation while it
                // waits.
                var result = stream.BeginRead(buffer, bytesRead, count - bytesRead, null, null);
                var loopCount = 0;

                // 50 polls of 100 ms mean the cancel file is checked about every 5 seconds, and
                // not on every poll.
                while (!cancelationRequested && !result.IsCompleted)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));

                    // only check cancellation request at each 5 seconds
                    if (++loopCount == 50)
                    {
                        cancelationRequested = checkCancellationRequested();
                        loopCount = 0;
                    }
                }

                // On cancellation the pending read is left unfinished and EndRead is not called.
                if (!cancelationRequested)
                {
                    var read = stream.EndRead(result);
                    // A read of zero bytes marks end of stream.
                    if (read == 0)
                    {
                        endOfStream = true;
                    }
                    else
                    {
                        bytesRead += read;
                    }
                }
            }
            if (cancelationRequested)
            {
                return null;
            }
            if (!endOfStream)
            {
                return buffer;
            }
            if (acceptLess)
            {
                var result = new byte[bytesRead];
                if (bytesRead > 0)
                {
                    Array.Copy(buffer, result, bytesRead);
                }
                return result;
            }
            throw new WebPkiException($"Unexpected end of message reached (bytes read: {bytesRead}, expected: {count})", ErrorCodes.io_error);
        }

        void write(Stream stdout, CommandResult result)
        {
            string jsonResult;

            try
            {
                jsonResult = result.ToJson();
                Trace("Result: {0}", jsonResult);
            }
            catch (Exception e)
            {
                Log($"An error has occurred while trying to serialize the command response: {e}");
                // A fixed fallback reply means the client still gets a well-formed failure when
                // serialization throws.
                jsonResult = "{ \"success\": false, \"exception\": { \"message\": \"An error has occurred while trying to serialize the command response.\", \"complete\": \"An error has occurred while trying to serialize the command response.\" } }";
            }

            var b = System.Text.Encoding.UTF8.GetBytes(jsonResult);
            // The check is on the encoded byte count, not the character count.
            if (b.Length > resultMaxLength)
            {
                b = System.Text.Encoding.UTF8.GetBytes(getCommandMaxLengthException(result).ToJson());
            }

            // The 4-byte length prefix has to be written before the body, and Flush sends the
            // whole message at once.
            stdout.Write(BitConverter.GetBytes(b.Length), 0, 4);
            stdout.Write(b, 0, b.Length);
            stdout.Flush();
        }

        CommandResult process(CommandMessage command)
        {
            // Success begins as false so that any exception leaves a failed result that still
            // carries the request id.
            var ret = new CommandResult
            {
                RequestId = command.RequestId,
                Success = false
            };

            try
            {
                ret.Response = commands.Execute(command);
                ret.Success = true;
            }
            catch (System.Reflection.TargetInvocationException te)
            {
                // The inner exception is unwrapped so that the reported error describes the
                // underlying failure rather than the invocation wrapper.
                Log("An error has occurred while processing a command: " + te.InnerException);
                ret.Exception = ExceptionModel.Create(te.InnerException);
            }
            catch (Exception e)
            {
                Log($"An error has occurred while processing a command: {e}");
                ret.Exception = ExceptionModel.Create(e);
            }

            return ret;
        }

        CommandResult getCommandMaxLengthException(CommandResult result)
        {
            string streamId = null;
            var streamLenght = 0;

            try
            {
                // Only a successful response with content is stored. A failed or empty result gets
                // an error with a null StreamId and a length of 0.
                if (result.Success && result.Response != null)
                {
                    var content = result.Response.ToJson();
                    streamId = commands.StoreBufferedResponse(content);
                    // The length counts characters of the JSON string, not encoded bytes.
                    streamLenght = content.Length;
                }
            }
            catch (Exception e)
            {
                // A storage failure is logged and swallowed. The client still receives the
                // max-length error, just without a stream id.
                Log($"Error storing buffered response: {e}");
            }

            return new CommandResult()
            {
                Success = false,
                RequestId = result.RequestId,
                StreamId = streamId,
                StreamLength = streamLenght,
                Exception = new ExceptionModel()
                {
                    Message = "Native response exceeded maximum length.",
                    Complete = "Native response exceeded maximum length.",
                    Origin = "native",
                    Code = "io_error"
                }
            };
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log($"An unhandled exception has occurred: {e.ExceptionObject}");
        }
    }
}
