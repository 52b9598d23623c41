/// <summary>
/// Implements IGALogger with empty methods, so any logging call made through this class does
/// nothing.
/// </summary>
public class GAEmptyLogger: IGALogger {
	
	
	#region IGALogger function
	
	public void log(string data){}
	public void logStartRequest(string url){}
	public void logSuccessfulRequest(string url){}
    public void logFailedRequest(string url, string error){}
	#endregion
	
}
