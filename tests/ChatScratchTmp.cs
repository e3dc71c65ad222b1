using Xunit;
namespace Tests { public class ChatScratchTmp { [Fact] public void Scratch() {
    var me = Harness.HostGame();
    var dev = ChatTests.JoinDev();
    var sw = new System.IO.StreamWriter("/work/main/tests/obj/chatscratch.log") { AutoFlush = true }; System.Console.SetOut(sw);
    dev.ReceiveEvent(new EventChatMessage { Message = "/pl die Hero" });
    Host.Player.RunFrames(2);
} } }
