// Stand-in for the Google Analytics client (Google.analytics): each hit becomes one tracking request; with no
// network it goes nowhere but to the logger, if one is set.
public interface IGALogger
{
	void logStartRequest(string url);
	void logFailedRequest(string url, string error);
}

public class Google
{
	public static readonly GoogleAnalytics analytics = new GoogleAnalytics();
}

public class GoogleAnalytics
{
	public IGALogger logger;

	public void logEvent(string prefix, string category, string action, string label, int value)
	{
		Send("t=event&dp=" + prefix + "&ec=" + category + "&ea=" + action + "&el=" + label + "&ev=" + value);
	}
	public void logPageView(string page) { Send("t=pageview&dp=" + page); }

	void Send(string query)
	{
		if (logger == null) return;
		string url = "http://www.google-analytics.com/__utm.gif?" + query;
		logger.logStartRequest(url);
		logger.logFailedRequest(url, "no network");
	}
}
