/// <summary>
/// One answer of the game's backend: its status, the payload under "data" (or "savetime") and the
/// session token, when the server sent one.
/// </summary>
public class ServerResponseData
{
    public ServerResponseStatus Status;
    public JSONObject JsonData;
    public string Token;
}
