/*
 * The caller's overload opens a loopback listener on a free port and writes the port and a new
 * random secret to the request file. It then starts RunElevated.exe with the request id. The other
 * overload reads that file, connects, sends the secret, receives the delegate and its data, and
 * runs them. Every message after that is a two-element array of a MessageKind and a value, written
 * with BinaryFormatter: any number of Progress messages, then one Result or Exception.
 */
namespace Nordeno {
    /// <summary>
    /// Runs a static method with its data in RunElevated.exe, elevated where the platform has elevation,
    /// and brings its progress, result or exception back over a loopback TCP connection.
    /// The request file, named by the request id in the temporary folder, holds the port of that connection
    /// and a secret that RunElevated.exe sends first on it.
    /// </summary>
    public static class ElevationHelper {
        /// <summary>
        /// Tag in the first slot of each message; the caller keeps reading on Progress and stops at
        /// Result or Exception.
        /// </summary>
        private enum MessageKind {
            Progress,
            Result,
            Exception
        }

        /// <summary>
        /// Each Report writes a Progress message on the same stream that later carries the final
        /// result.
        /// </summary>
        private sealed class StreamProgress : System.IProgress<object> {
            private readonly System.IO.Stream _stream;

            public StreamProgress(System.IO.Stream stream) {
                _stream = stream;
            }

            public void Report(object value) {
                Send(_stream, MessageKind.Progress, value);
            }
        }

        /// <summary>
        /// Both sides find the file from the id alone, so the id passed on the command line is all
        /// the started process needs.
        /// </summary>
        private static string GetRequestPath(System.Guid requestId) {
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), requestId.ToString());
        }

        private static string GetRunElevatedPath() {
            // The code base, not the location: a host that shadow-copies assemblies (a test runner) copies BPS.Utilities.dll alone.
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new System.Uri(typeof(ElevationHelper).Assembly.CodeBase).LocalPath), "RunElevated.exe");
        }

        /// <summary>
        /// Reads up to secret.Length bytes, stopping early if the stream ends, and compares them
        /// with the secret. An IO error counts as a failed check.
        /// </summary>
        private static bool IsAuthenticated(System.Net.Sockets.TcpClient client, byte[] secret) {
            try {
                System.IO.Stream stream = client.GetStream();
                byte[] received = new byte[secret.Length];
                int count = 0;
                int read;
                while (count < received.Length && (read = stream.Read(received, count, received.Length - count)) > 0) {
                    count += read;
                }
                // A short read makes count differ from the length, so difference is nonzero. The
                // loop then ORs in every byte's difference rather than returning at the first
                // mismatch.
                int difference = count ^ received.Length;
                for (int i = 0; i < secret.Length; i++) {
                    difference |= received[i] ^ secret[i];
                }
                return difference == 0;
            }
            catch (System.IO.IOException) {
                return false;
            }
        }

        private static void Send(System.IO.Stream stream, MessageKind kind, object value) {
            // The lock keeps messages sent from different threads, such as progress reports, from
            // interleaving their bytes on the stream.
            lock (stream) {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new object[] { kind, value });
            }
        }

        /// <summary>
        /// Runs <paramref name="method"/> with <paramref name="data"/> in RunElevated.exe and returns its result.
        /// </summary>
        public static object ExecuteElevated(System.Func<object, System.IProgress<object>, object> method, object data, System.IProgress<object> progress) {
            System.Guid requestId = System.Guid.NewGuid();
            // Port 0 lets the system choose a free port, read back from LocalEndpoint for the
            // request file.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            try {
                // The secret reaches the other process only through the request file.
                byte[] secret = new byte[32];
                using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create()) {
                    random.GetBytes(secret);
                }
                System.IO.File.WriteAllText(GetRequestPath(requestId), ((System.Net.IPEndPoint)listener.LocalEndpoint).Port.ToString(System.Globalization.CultureInfo.InvariantCulture) + System.Environment.NewLine + System.Convert.ToBase64String(secret));
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(GetRunElevatedPath(), requestId.ToString());
                // The Mono.Runtime type is present only under Mono. There the exe is started
                // through the mono command, with its path as the first argument, quoted by
                // Compose.
                if (System.Type.GetType("Mono.Runtime") != null) {
                    // No elevation here: RunElevated runs with the caller's rights.
                    startInfo.Arguments = Zendeno.CommandLine.Compose(new[] { startInfo.FileName, startInfo.Arguments });
                    startInfo.FileName = "mono";
                    startInfo.UseShellExecute = false;
                }
                else {
                    // The runas verb requests elevation from Windows and needs UseShellExecute set
                    // to true.
                    startInfo.Verb = "runas";
                    startInfo.UseShellExecute = true;
                }
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo)) {
                    System.Net.Sockets.TcpClient accepted = null;
                    // Loops until a connection presents the secret; a connection that fails the
                    // check is closed and the next one is awaited.
                    while (accepted == null) {
                        System.Threading.Tasks.Task<System.Net.Sockets.TcpClient> accept = listener.AcceptTcpClientAsync();
                        // Polls every 100 ms so that a process that exits without connecting ends
                        // the wait with an exception instead of blocking forever.
                        while (!accept.Wait(100)) {
                            if (process.HasExited) {
                                throw new System.InvalidOperationException(System.FormattableString.Invariant($"RunElevated.exe ended with exit code {process.ExitCode} before it took request {requestId}."));
                            }
                        }
                        accepted = accept.Result;
                        if (!IsAuthenticated(accepted, secret)) {
                            accepted.Close();
                            accepted = null;
                        }
                    }
                    using (System.Net.Sockets.TcpClient client = accepted) {
                        System.IO.Stream stream = client.GetStream();
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        // The delegate and its data go out together in one array, so both must be
                        // serializable by BinaryFormatter.
                        formatter.Serialize(stream, new object[] { method, data });
                        while (true) {
                            // Reads messages until Result returns its value or Exception rethrows.
                            object[] message = (object[])formatter.Deserialize(stream);
                            switch ((MessageKind)message[0]) {
                                case MessageKind.Progress:
                                    progress?.Report(message[1]);
                                    break;
                                case MessageKind.Result:
                                    return message[1];
                                default:
                                    // ExceptionDispatchInfo rethrows the remote exception with its
                                    // original stack trace, so the break after it is never
                                    // reached.
                                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture((System.Exception)message[1]).Throw();
                                    break;
                            }
                        }
                    }
                }
            }
            finally {
                // Runs on every exit path, including exceptions, so the port is released and the
                // file holding the secret is deleted.
                listener.Stop();
                System.IO.File.Delete(GetRequestPath(requestId));
            }
        }

        /// <summary>
        /// Runs the request <paramref name="requestId"/> in this process and sends back its progress and its result or exception.
        /// </summary>
        public static void ExecuteElevated(System.Guid requestId) {
            // The file's first line holds the port in invariant digits and its second the Base64
            // secret, as the other overload writes them.
            string[] requestLines = System.IO.File.ReadAllLines(GetRequestPath(requestId));
            int port = int.Parse(requestLines[0], System.Globalization.CultureInfo.InvariantCulture);
            using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient()) {
                client.Connect(System.Net.IPAddress.Loopback, port);
                System.IO.Stream stream = client.GetStream();
                byte[] secret = System.Convert.FromBase64String(requestLines[1]);
                // The secret goes first, because the caller checks these bytes before it sends the
                // request.
                stream.Write(secret, 0, secret.Length);
                object result;
                MessageKind kind = MessageKind.Result;
                // Failures in reading the request or in the method itself are caught and sent back
                // as an Exception message, to be rethrown in the caller.
                try {
                    object[] request = (object[])new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
                    result = ((System.Func<object, System.IProgress<object>, object>)request[0])(request[1], new StreamProgress(stream));
                }
                catch (System.Exception e) {
                    kind = MessageKind.Exception;
                    result = e;
                }
                // Exactly one final message ends the exchange; the caller's loop returns or throws
                // on it.
                Send(stream, kind, result);
            }
        }
    }
}
