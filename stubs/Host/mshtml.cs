// Stand-in for the MSHTML COM type library (mshtml): the document interfaces the cloud page reaches through the WPF
// WebBrowser.
namespace mshtml
{
	public interface IHTMLElement
	{
		void click();
	}

	public interface IHTMLElementCollection
	{
		object item(object name, object index);
	}

	public interface IHTMLDocument2
	{
		IHTMLElementCollection all { get; }
	}
}
