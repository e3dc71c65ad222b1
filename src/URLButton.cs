/*
 * OnOpen opens a fixed web address chosen by URLType through Application.OpenURL, or URLOther when
 * the type is Other.
 */
using UnityEngine;

public class URLButton : MonoBehaviour
{
	public enum EURLType {
		HTTP, Facebook, Twitter, YouTube, GooglePlus, Other
	}

	public EURLType URLType;

	/// <summary>
	/// Read only for the Other type; the fixed types ignore it.
	/// </summary>
	public string URLOther;

	public void OnOpen() {
		if (URLType == EURLType.HTTP) {
			Application.OpenURL("http://www.studio.example/");
		} else if (URLType == EURLType.Facebook) {
			Application.OpenURL("https://www.facebook.com/examplestudio/");
		} else if (URLType == EURLType.Twitter) {
			Application.OpenURL("https://twitter.com/ExampleStudio");
		} else if (URLType == EURLType.YouTube) {
			Application.OpenURL("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID");
		} else if (URLType == EURLType.GooglePlus) {
			Application.OpenURL("https://plus.google.com/u/0/000000000000000000000");
		} else if (URLType == EURLType.Other) {
			Application.OpenURL(URLOther);
		}
	}
}
