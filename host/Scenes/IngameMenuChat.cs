// The in-game menu's chat window: WindowChat with its window, input field (ChatInput), message text and container.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void IngameMenuChat()
        {
            WindowChat chat = Make<WindowChat>("WindowChat");
            chat.WindowsToShow = new[] { Make<UIWindow>("ChatWindow", chat.transform) };
            chat.InputMessage = Make<TMP_InputField>("ChatInput", chat.WindowsToShow[0].transform);
            chat.MessageContainer = Make("MessageContainer", chat.transform);
            chat.ScrollView = Make<ScrollRect>("ChatScrollView", chat.MessageContainer.transform);
            chat.TextMessages = Make<TextMeshProUGUI>("ChatMessages", chat.ScrollView.transform);
        }
    }
}
