// Stand-in for Easy Save 2 (ES2): ES2Web, which asks the ES2 web script at a URL to act on a saved file.
using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;

/// <summary>
/// Sends "POST url?mode=...&webfilename=...&webtag=..." to the web script; the file name and tag
/// come from settings.filenameData. Run its request methods as coroutines and watch isDone and
/// isError.
/// </summary>
public class ES2Web
{
	static readonly HttpClient client = new HttpClient();

	public readonly string url;
	public ES2Settings settings;

	public bool isDone { get; private set; }
	public bool isError { get; private set; }
	public string errorMessage { get; private set; }
	public string errorCode { get; private set; }

	public ES2Web(string url, ES2Settings settings)
	{
		this.url = url;
		this.settings = settings;
	}

	/// <summary>
	/// Deletes the tag from the file on the server, or the whole file when the tag is empty.
	/// </summary>
	public IEnumerator Delete()
	{
		return Send("delete");
	}

	IEnumerator Send(string mode)
	{
		isDone = false;
		isError = false;
		Task<HttpResponseMessage> request;
		try
		{
			request = client.PostAsync(RequestUri(mode), new ByteArrayContent(new byte[0]));
		}
		catch (Exception e)
		{
			Fail("00", e.Message);
			yield break;
		}
		while (!request.IsCompleted)
			yield return null;
		if (request.IsFaulted || request.IsCanceled)
		{
			Fail("00", request.Exception != null ? request.Exception.GetBaseException().Message : "Request cancelled");
			yield break;
		}
		using (var response = request.Result)
		{
			if (!response.IsSuccessStatusCode)
			{
				Fail(((int)response.StatusCode).ToString(), response.Content.ReadAsStringAsync().Result);
				yield break;
			}
		}
		isDone = true;
	}

	string RequestUri(string mode)
	{
		var data = settings.filenameData;
		return url + (url.Contains("?") ? "&" : "?") + "mode=" + mode
			+ "&webfilename=" + Uri.EscapeDataString(data.filePath ?? string.Empty)
			+ "&webtag=" + Uri.EscapeDataString(data.tag ?? string.Empty);
	}

	void Fail(string code, string message)
	{
		errorCode = code;
		errorMessage = message;
		isError = true;
		isDone = true;
	}
}
