/*
 * Runs a native messaging host that reads length-prefixed JSON commands from standard input,
 * executes them, and writes length-prefixed JSON results to standard output. Main sets up
 * configuration and logging, then work loops through read, process and write until input ends, a
 * cancellation is detected, or a message does not ask to be kept alive. While waiting for input,
 * reads poll every 100 ms and check a cancel file about every five seconds. A reply too large to
 * send is stored through Commands and replaced with an error that carries a stream id and length.
 */
using Melsano.WebPKI.API;
using Melsano.WebPki.CommonApi;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

class CommandHost {

	/// <summary>
	/// Upper bound in bytes for an outgoing JSON body; write swaps anything larger for a
	/// CommandMaxLengthExceeded result.
	/// </summary>
	private static readonly int MAX_COMMAND_LENGTH = 1048572;

	[STAThread]
	static int Main(string[] args) {
		AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		Config.ProductName = Global.ProductName;
		// CreateSubKey opens the key under the current user, creating it if missing; its path
		// includes the major version and the display name.
		Config.AppRegKey = Registry.CurrentUser.CreateSubKey(string.Format(@"Software\Melsano Software\CAPI\WebPKI-NativeHost\v{0}\{1}", Global.Host_MajorVersion, Global.ProductDisplayName));
		Config.ProductDisplayName = Global.ProductDisplayName;
		Util.Log("Native Messaging Host (" + "ChromeWin" + ") started. ProtocolVersion: " + Global.Host_Version + ". Args: " + string.Join(", ", args));

		try {
			// Exit code 0 means the loop ended normally; 1 means an exception escaped work.
			new CommandHost().work();
			return 0;
		} catch (Exception ex) {
			Util.Log("Native Messaging Host error: " + ex);
			return 1;
		}
	}

	private void work() {
		using (Stream browserIn = Console.OpenStandardInput())
		using (Stream browserOut = Console.OpenStandardOutput()) {
			CommandMessage commandMessage;
			while ((commandMessage = read(browserIn)) != null) {
				CommandResult commandResult = process(commandMessage);
				write(browserOut, commandResult);
				// A message without KeepAlive gets exactly one reply before the host exits.
				if (!commandMessage.KeepAlive) {
					break;
				}
			}
		}
	}


	/// <summary>
	/// Set when the host is constructed; only cancel timestamps later than this count, so a cancel
	/// file left by an earlier run is ignored.
	/// </summary>
	private DateTimeOffset start = DateTimeOffset.Now;

	private bool checkCancellationRequested() {
		if (File.Exists(Config.CancelFilePath)) {
			string content = File.ReadAllText(Config.CancelFilePath, Encoding.ASCII);
			if (DateTimeOffset.TryParse(content, out DateTimeOffset cancelDt)) {
				return cancelDt > this.start;
			} else {
				Util.Log("Cancel file contains wrong content: '{0}'", content);
				return false;
			}
		} else {
			return false;
		}
	}

	private CommandMessage read(Stream @in) {
		// allowPartial lets a clean EOF before any length bytes end the loop with null instead of
		// throwing.
		byte[] length = readCheckingForCancellation(@in, 4, true);
		if (length == null || length.Length == 0) { // EOF (no input from browser)
			return null;
		}
		if (length.Length < 4) {
			throw new WebPkiException("Native message size has less than 4 bytes", ErrorCodes.NativeInternalError);
		}
		// The prefix is read in the machine's byte order via BitConverter, matching how write
		// frames replies.
		int commandLength = BitConverter.ToInt32(length, 0);
		if (commandLength == 0) {
			throw new Exception("Native message size: " + commandLength);
		}
		byte[] commandJson = readCheckingForCancellation(@in, commandLength, false);
		// Null here means cancellation was detected during the body read.
		if (commandJson == null) {
			return null;
		}
		string json = Encoding.UTF8.GetString(commandJson, 0, commandLength);
		Util.Trace("Reading message from browser. Command json: {0}", json);
		try {
			return JsonConvert.DeserializeObject<CommandMessage>(json);
		} catch (Exception ex) {
			throw new WebPkiException("Error parsing native message JSON: ", ex, ErrorCodes.NativeCommandDeserializingError);
		}
	}

	private byte[] readCheckingForCancellation(Stream @in, int length, bool allowPartial) {
		byte[] read = new byte[length];

		bool checkForCancellation = false;
		bool eof = false;
		int totalRead = 0;
		// Loops because one stream read may return fewer bytes than requested.
		while (!checkForCancellation && !eof && totalRead < length) {
			IAsyncResult ar = @in.BeginRead(read, totalRead, length - totalRead, null, null);
			int timeout = 0;
			// wait for input or cancel file
			while (!checkForCancellation && !ar.IsCompleted) {
				System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
				// Fifty sleeps of 100 ms mean the cancel file is checked about every 5 seconds
				// while no input arrives.
				if (++timeout == 50) {
					checkForCancellation = checkCancellationRequested();
					timeout = 0;
				}
			}
			// On cancellation EndRead is skipped, so the method returns null without waiting for
			// the pending read.
			if (!checkForCancellation) {
				int lengthRead = @in.EndRead(ar);
				if (lengthRead == 0) eof = true;
				totalRead += lengthRead;
			}
		}
		if (checkForCancellation) {
			return null;
		}
		// Example: asking for 4 bytes and getting 2 before EOF returns a 2-byte array when
		// allowPartial is true, which read then rejects; without allowPartial it throws.
		if (!eof) {
			return read;
		} else if (allowPartial) {
			byte[] r2 = new byte[totalRead];
			if (totalRead > 0) {
				Array.Copy(read, r2, totalRead);
			}
			return r2;
		} else {
			throw new WebPkiException(string.Format("Native message error reading from browser. Bytes read: {0}/{1}", totalRead, length), ErrorCodes.NativeInternalError);
		}
	}

	private void write(Stream @out, CommandResult result) {
		string json;
		try {
			json = result.ToJson();
			Util.Trace("Writing message to browser. Command result json: {0}", json);
		} catch (Exception ex) {
			Util.Log("Error in command result JSON: " + ex);
			// The fixed fallback still gives the browser a framed reply when serialization fails.
			json = "{\"succes\":false,\"exception\":\"CommandResultSerializingError\"}";
		}
		byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
		if (jsonBytes.Length > MAX_COMMAND_LENGTH) {
			jsonBytes = Encoding.UTF8.GetBytes(getCommandMaxLengthException(result).ToJson());
		}
		@out.Write(BitConverter.GetBytes(jsonBytes.Length), 0, 4);
		@out.Write(jsonBytes, 0, jsonBytes.Length);
		@out.Flush();
	}


	private Commands commands = new Commands(Global.Host_Version);

	private CommandResult process(CommandMessage commandMessage) {
		CommandResult commandResult = new CommandResult() {
			RequestId = commandMessage.RequestId,
			Success = false
		};
		try {
			commandResult.Response = commands.Execute(commandMessage);
			commandResult.Success = true;
		} catch (System.Reflection.TargetInvocationException ex) {
			Util.Log("Error processing command: " + ex.InnerException);
			commandResult.Exception = ExceptionModel.Create(ex.InnerException);
		} catch (Exception ex) {
			Util.Log("Error processing command: " + ex);
			commandResult.Exception = ExceptionModel.Create(ex);
		}
		return commandResult;
	}

	/// <summary>
	/// Stores the full response JSON so it can be fetched later by stream id; if the command failed
	/// or buffering throws, streamId stays null and length 0. The length counts string characters,
	/// not UTF-8 bytes.
	/// </summary>
	private CommandResult getCommandMaxLengthException(CommandResult commandResult) {
		string streamId = null;
		int length = 0;
		try {
			if (commandResult.Success && commandResult.Response != null) {
				string json = commandResult.Response.ToJson();
				streamId = commands.StoreBufferedResponse(json);
				length = json.Length;
			}
		} catch (Exception ex) {
			Util.Log(string.Format("Error in command buffering: {0}", ex));
		}
		return new CommandResult {
			Success = false,
			RequestId = commandResult.RequestId,
			StreamId = streamId,
			StreamLength = length,
			Exception = new ExceptionModel {
				Message = "CommandMaxLengthExceeded",
				Complete = "CommandMaxLengthExceeded",
				Origin = "CommandMaxLengthExceeded",
				Code = "CommandMaxLengthExceeded"
			}
		};
	}

	private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
		Util.Log("Unhandled exception: " + e.ExceptionObject?.ToString());
	}

}
