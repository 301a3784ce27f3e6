// Stand-in for the cloud the app talks to (Cognito sign-in, the identity pool's temporary keys,
// the app's Lambda functions and S3), as one small HTTP server on 127.0.0.1. Accounts, titles,
// tokens, keys and reset codes are kept in state.json in its data folder, objects as files there;
// with no state yet it starts from seed.json beside it. Not AWS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AWS.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spark;

namespace CloudStandIn
{
	public sealed class CloudServer : IDisposable
	{
		private static readonly string[] AdminFunctions =
		{
			"CreateUserHandler", "RefreshUserPoolHandler", "DeleteUserHandler", "ChangeUserParametersHandler",
			"CreateCPRDocHandler", "RefreshUserPDFPoolHandler", "ValidatePDFDocumentHandler", "DeletePDFDocumentHandler",
			"CreateArchiveDocumentHandler", "ValidateArchiveDocumentHandler", "DeleteArchiveDocumentHandler"
		};

		private readonly HttpListener _listener = new HttpListener();
		private readonly object _gate = new object();
		private readonly string _statePath;
		private readonly string _objectsFolder;
		private readonly State _state;

		public string Url { get; }

		private CloudServer(string dataFolder)
		{
			Directory.CreateDirectory(dataFolder);
			_statePath = Path.Combine(dataFolder, "state.json");
			_objectsFolder = Directory.CreateDirectory(Path.Combine(dataFolder, "objects")).FullName;
			string source = File.Exists(_statePath) ? _statePath : Path.Combine(AppContext.BaseDirectory, "seed.json");
			_state = JsonConvert.DeserializeObject<State>(File.ReadAllText(source));

			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = $"http://127.0.0.1:{port}";
			_listener.Prefixes.Add(Url + "/");
		}

		/// <summary>
		/// Starts the server on a free port of 127.0.0.1, keeping its state in dataFolder.
		/// </summary>
		public static CloudServer Start(string dataFolder)
		{
			var server = new CloudServer(dataFolder);
			server._listener.Start();
			Task.Run(server.AcceptLoop);
			return server;
		}

		public void Dispose()
		{
			_listener.Close();
		}

		private async Task AcceptLoop()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception) when (!_listener.IsListening)
				{
					return;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.RawUrl.Split('?')[0];
			// Every POST is read as Cognito or Lambda JSON. S3's own POST calls, such as starting
			// a multipart upload, are therefore not treated as S3 here.
			bool isS3 = request.HttpMethod != "POST";
			try
			{
				lock (_gate)
				{
					if (isS3)
					{
						HandleS3(context, path);
						return;
					}

					JObject body = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
					Match lambda = Regex.Match(path, "^/2015-03-31/functions/([^/]+)/invocations$");
					string target = request.Headers["X-Amz-Target"] ?? "";
					object reply;
					try
					{
						reply = lambda.Success
							? InvokeFunction(lambda.Groups[1].Value, body)
							: Cognito(target.Substring(target.IndexOf('.') + 1), body);
					}
					catch (Exception e) when (lambda.Success && e is not CloudError)
					{
						// As in Lambda, a function that fails answers 200 with X-Amz-Function-Error
						// and its error as the payload.
						context.Response.Headers["X-Amz-Function-Error"] = "Unhandled";
						reply = new { errorType = e.GetType().Name, errorMessage = e.Message };
					}
					File.WriteAllText(_statePath, JsonConvert.SerializeObject(_state, Formatting.Indented));
					Send(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply)));
				}
			}
			catch (CloudError e)
			{
				string text = isS3
					? $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>{e.Code}</Code><Message>{e.Message}</Message></Error>"
					: JsonConvert.SerializeObject(new Dictionary<string, string> { ["__type"] = e.Code, ["message"] = e.Message });
				Send(context.Response, e.Status, isS3 ? "application/xml" : "application/json", Encoding.UTF8.GetBytes(text));
			}
		}

		private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		private object Cognito(string action, JObject p)
		{
			Account account = FindAccount((string)p["Username"]);
			switch (action)
			{
				case "InitiateAuth":
					if (account == null)
						throw new CloudError("UserNotFoundException", "User does not exist.");
					if (account.Password != (string)p["Password"])
						throw new CloudError("NotAuthorizedException", "Incorrect username or password.");
					account.IsVerified = true;
					// The tokens are returned as top-level fields, unlike Cognito's InitiateAuth,
					// which nests them in AuthenticationResult.
					var session = new Session { AccessToken = NewToken(), IdToken = NewToken(), RefreshToken = NewToken(), UserNumber = account.UserNumber };
					_state.Sessions.Add(session);
					return session;
				case "RevokeToken":
					_state.Sessions.RemoveAll(s => s.RefreshToken == (string)p["Token"]);
					return new { };
				case "ForgotPassword":
					if (account == null)
						throw new CloudError("UserNotFoundException", "User does not exist.");
					string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("000000");
					_state.ResetCodes[account.Email] = code;
					// The code is only printed to the console, whereas Cognito sends it by e-mail
					// or SMS.
					Console.WriteLine($"[cloud stand-in] e-mail to {account.Email}: your password reset code is {code}");
					return new { };
				case "ConfirmForgotPassword":
					if (account == null)
						throw new CloudError("UserNotFoundException", "User does not exist.");
					if (!_state.ResetCodes.TryGetValue(account.Email, out string expected) || expected != (string)p["ConfirmationCode"])
						throw new CloudError("CodeMismatchException", "Invalid verification code provided, please try again.");
					if (((string)p["Password"] ?? "").Length < 8)
						throw new CloudError("InvalidPasswordException", "Password did not conform with policy: Password not long enough");
					account.Password = (string)p["Password"];
					_state.ResetCodes.Remove(account.Email);
					return new { };
				case "GetCredentialsForIdentity":
					// The IdToken alone identifies the caller, unlike GetCredentialsForIdentity,
					// which takes an IdentityId and a Logins map. The key is also returned flat
					// rather than inside Credentials.
					Session owner = _state.Sessions.Find(s => s.IdToken != null && s.IdToken == (string)p["IdToken"])
						?? throw new CloudError("NotAuthorizedException", "Invalid login token.");
					var key = new IssuedKey { AccessKeyId = "ASIA" + NewToken().Substring(0, 16).ToUpperInvariant(), SecretKey = NewToken(), SessionToken = NewToken(), Expiration = DateTime.UtcNow.AddHours(1), UserNumber = owner.UserNumber };
					_state.Keys.Add(key);
					return key;
				default:
					throw new CloudError("UnknownOperationException", $"Unknown operation {action}.");
			}
		}

		private object InvokeFunction(string function, JObject p)
		{
			// No request signature is checked, unlike Lambda's Invoke; the caller is found only
			// from the AccessToken in the payload.
			Session session = _state.Sessions.Find(s => s.AccessToken == (string)p["AccessToken"]);
			Account caller = session == null ? null : _state.Accounts.Find(a => a.UserNumber == session.UserNumber);
			bool isAdminFunction = AdminFunctions.Contains(function);
			if (!isAdminFunction && function != "IsAdminHandler" && function != "RefreshClientPDFPoolHandler")
				throw new CloudError("ResourceNotFoundException", $"Function not found: {function}", 404);
			if (caller == null || (isAdminFunction && !caller.IsAdmin))
				return Reply(FormErrorType.DontHaveAccess);

			Account user = FindAccount((string)p["UserEmail"]);
			switch (function)
			{
				case "IsAdminHandler":
					return new { Success = caller.IsAdmin, UserInfo = caller.ToInfo(), ErrorType = FormErrorType.None };
				case "RefreshClientPDFPoolHandler":
					return new { PdfList = caller.Titles, ErrorType = FormErrorType.None };
				case "RefreshUserPoolHandler":
					return new { UserList = _state.Accounts.Select(a => a.ToInfo()), ErrorType = FormErrorType.None };
				case "CreateUserHandler":
					return CreateUser(p);
				case "CreateCPRDocHandler":
					return StoreTitle(p["PdfInfo"].ToObject<PDFInfo>());
			}

			if (user == null)
				return Reply(FormErrorType.UsernameNotExist);
			switch (function)
			{
				case "DeleteUserHandler":
					_state.Accounts.Remove(user);
					_state.Sessions.RemoveAll(s => s.UserNumber == user.UserNumber);
					_state.Keys.RemoveAll(k => k.UserNumber == user.UserNumber);
					return Reply(FormErrorType.None);
				case "ChangeUserParametersHandler":
					return ChangeParameter(user, p["ParameterType"].ToObject<ChangeUserParameterType>(), (string)p["ParameterValue"] ?? "");
				case "RefreshUserPDFPoolHandler":
					return new { PdfList = user.Titles, ErrorType = FormErrorType.None };
			}

			string cprNumber = (string)(p["PDFDocumentID"] ?? p["CPRDocumentID"] ?? p["CPRKey"]);
			int index = user.Titles.FindIndex(t => t.CprNumber == cprNumber);
			if (index < 0)
				return Reply(FormErrorType.LambdaError);
			PDFInfo title = user.Titles[index];
			List<ArchiveInfo> archives = (title.Archives ?? new ArchiveInfo[0]).ToList();
			int archive = archives.FindIndex(a => a.KeyName == (string)p["KeyName"]);
			switch (function)
			{
				case "ValidatePDFDocumentHandler":
					title.IsVerified = true;
					break;
				case "DeletePDFDocumentHandler":
					user.Titles.RemoveAt(index);
					return Reply(FormErrorType.None);
				case "CreateArchiveDocumentHandler":
					archives.Add(p["ArchiveInfo"].ToObject<ArchiveInfo>());
					break;
				case "ValidateArchiveDocumentHandler" when archive >= 0:
					archives[archive] = new ArchiveInfo { KeyName = archives[archive].KeyName, ArchiveName = archives[archive].ArchiveName, IsVerified = true };
					break;
				case "DeleteArchiveDocumentHandler" when archive >= 0:
					File.Delete(ObjectPath(archives[archive].KeyName));
					archives.RemoveAt(archive);
					break;
				default:
					return Reply(FormErrorType.LambdaError);
			}
			title.Archives = archives.ToArray();
			user.Titles[index] = title;
			return Reply(FormErrorType.None);
		}

		private object CreateUser(JObject p)
		{
			string email = (string)p["Email"] ?? "";
			if (FindAccount(email) != null)
				return Reply(FormErrorType.EmailInUse);
			if (!email.Contains('@'))
				return Reply(FormErrorType.EmailIsInvalid);
			if (((string)p["Password"] ?? "").Length < 8)
				return Reply(FormErrorType.Least8Characters);
			_state.Accounts.Add(new Account
			{
				UserNumber = _state.Accounts.Select(a => a.UserNumber).DefaultIfEmpty(0).Max() + 1,
				Name = (string)p["Name"],
				Email = email,
				Phone = (string)p["Phone"],
				Password = (string)p["Password"]
			});
			return Reply(FormErrorType.None);
		}

		private object ChangeParameter(Account user, ChangeUserParameterType type, string value)
		{
			switch (type)
			{
				case ChangeUserParameterType.Email:
					if (FindAccount(value) != null)
						return Reply(FormErrorType.EmailInUse);
					user.Email = value;
					user.Titles = user.Titles.Select(t => { t.UserEmail = value; return t; }).ToList();
					break;
				case ChangeUserParameterType.Phone:
					user.Phone = value;
					break;
				case ChangeUserParameterType.Name:
					user.Name = value;
					break;
				case ChangeUserParameterType.Password:
					if (value.Length < 8)
						return Reply(FormErrorType.Least8Characters);
					user.Password = value;
					break;
			}
			return Reply(FormErrorType.None);
		}

		/// <summary>
		/// Stores the title under its CprNumber for its account, replacing one with that number and
		/// keeping its archives.
		/// </summary>
		private object StoreTitle(PDFInfo title)
		{
			Account owner = FindAccount(title.UserEmail);
			if (owner == null)
				return Reply(FormErrorType.UsernameNotExist);
			int index = owner.Titles.FindIndex(t => t.CprNumber == title.CprNumber);
			if (index >= 0)
			{
				title.Archives = owner.Titles[index].Archives;
				owner.Titles[index] = title;
			}
			else
			{
				owner.Titles.Add(title);
			}
			return Reply(FormErrorType.None);
		}

		private void HandleS3(HttpListenerContext context, string path)
		{
			HttpListenerRequest request = context.Request;
			Match credential = Regex.Match(request.Headers["Authorization"] ?? "", "Credential=([^/]+)/");
			// Only the access key id and its expiry are checked; the signature is never verified,
			// whereas S3 rejects a request whose SigV4 signature does not match.
			if (!_state.Keys.Any(k => k.AccessKeyId == credential.Groups[1].Value && k.Expiration > DateTime.UtcNow))
				throw new CloudError("InvalidAccessKeyId", "The AWS access key Id you provided does not exist in our records.", 403);

			// The first path segment, the bucket, is dropped, so "/b/x/y.pdf" is key "x/y.pdf" and
			// all buckets share one folder.
			string file = ObjectPath(Uri.UnescapeDataString(path.Substring(path.IndexOf('/', 1) + 1)));
			byte[] data;
			if (request.HttpMethod == "PUT")
			{
				var body = new MemoryStream();
				request.InputStream.CopyTo(body);
				data = body.ToArray();
				if ((request.Headers["Content-Encoding"] ?? "").Contains("aws-chunked") || (request.Headers["x-amz-content-sha256"] ?? "").StartsWith("STREAMING-"))
					data = DecodeChunks(data);
				File.WriteAllBytes(file, data);
				context.Response.Headers["ETag"] = ETag(data);
				Send(context.Response, 200, "application/xml", new byte[0]);
				return;
			}

			// Only PUT and GET are served; DELETE and HEAD get 501 here, though S3 serves them.
			if (request.HttpMethod != "GET")
				throw new CloudError("NotImplemented", $"{request.HttpMethod} is not served here.", 501);
			if (!File.Exists(file))
				throw new CloudError("NoSuchKey", "The specified key does not exist.", 404);
			data = File.ReadAllBytes(file);
			context.Response.Headers["ETag"] = ETag(data);
			context.Response.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(file).ToString("R");
			Send(context.Response, 200, "application/octet-stream", data);
		}

		/// <summary>
		/// Decodes an aws-chunked body: chunks of "hex-size[;extensions]\r\n data \r\n", ending with a
		/// chunk of size 0 and the trailers.
		/// </summary>
		private static byte[] DecodeChunks(byte[] body)
		{
			var output = new MemoryStream();
			int position = 0;
			while (true)
			{
				int lineEnd = position;
				while (body[lineEnd] != '\r' || body[lineEnd + 1] != '\n')
					lineEnd++;
				// Chunk signatures in the extensions are split off and never checked, whereas S3
				// verifies each one.
				int size = Convert.ToInt32(Encoding.ASCII.GetString(body, position, lineEnd - position).Split(';')[0], 16);
				position = lineEnd + 2;
				if (size == 0)
					return output.ToArray();
				output.Write(body, position, size);
				position += size + 2;
			}
		}

		private static string ETag(byte[] data) => "\"" + Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant() + "\"";

		private string ObjectPath(string key) => Path.Combine(_objectsFolder, Uri.EscapeDataString(key));

		private Account FindAccount(string email) => _state.Accounts.Find(a => a.Email == email);

		private static object Reply(FormErrorType error) => new { Success = error == FormErrorType.None, ErrorType = error };

		private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

		private sealed class CloudError : Exception
		{
			public CloudError(string code, string message, int status = 400) : base(message)
			{
				Code = code;
				Status = status;
			}

			public string Code { get; }
			public int Status { get; }
		}

		private sealed class State
		{
			public List<Account> Accounts = new List<Account>();
			public List<Session> Sessions = new List<Session>();
			public List<IssuedKey> Keys = new List<IssuedKey>();
			public Dictionary<string, string> ResetCodes = new Dictionary<string, string>();
		}

		private sealed class Account
		{
			public int UserNumber;
			public string Name;
			public string Email;
			public string Phone;
			public string Password;
			public bool IsAdmin;
			public bool IsVerified;
			public List<PDFInfo> Titles = new List<PDFInfo>();

			public UserInfo ToInfo() => new UserInfo { UserNumber = UserNumber, Name = Name, Email = Email, Phone = Phone, IsVerified = IsVerified };
		}

		private sealed class Session
		{
			public string AccessToken;
			public string IdToken;
			public string RefreshToken;
			public int UserNumber;
		}

		private sealed class IssuedKey
		{
			public string AccessKeyId;
			public string SecretKey;
			public string SessionToken;
			public DateTime Expiration;
			public int UserNumber;
		}
	}
}
