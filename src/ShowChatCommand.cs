/*
 * Toggles how players are drawn by switching their mesh renderers on or off. "show" and "hide" act
 * on one named player, the "others" variants skip the caller, and the "all" variants include the
 * caller. "shownames" and "hidenames" only flip the entity manager's HideNames flag.
 */
using UnityEngine;

[ChatCommand(new string[] { "show", "hide", "showothers", "hideothers", "showall", "hideall","shownames","hidenames"}, 
    "Shows or hide players (locally only)", EServerRank.User)]
public class ShowChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    {
        switch (CurCommand)
        {
            case "show":
                Player player;
                if (TryGetPlayer(args, 0, 1, out player))
                { showPlayer(player, true); }
                break;
            case "hide":
                if (TryGetPlayer(args, 0, 1, out player))
                { showPlayer(player, false); }
                break;
            case "showothers":
                var ps = EntityManager.Instance.getAllPlayer();
                foreach (var p in ps)
                {
                    // Matching the caller by reference keeps the issuing player's own model
                    // unchanged.
                    if (p == CurPlayer)
                    { continue; }
                    showPlayer(p, true);
                }
                break;
            case "hideothers":
                var ps2 = EntityManager.Instance.getAllPlayer();
                foreach (var p in ps2)
                {
                    if (p == CurPlayer)
                    { continue; }
                    showPlayer(p, false);
                }
                break;
            case "showall":
                var ps3 = EntityManager.Instance.getAllPlayer();
                foreach (var p in ps3)
                {
                    showPlayer(p, true);
                }
                break;
            case "hideall":
                var ps4 = EntityManager.Instance.getAllPlayer();
                foreach (var p in ps4)
                {
                    showPlayer(p, false);
                }
                break;
            case "shownames":
                // Only the flag changes here; no player renderers are touched.
                EntityManager.Instance.HideNames = false;
                break;
            case "hidenames":
                EntityManager.Instance.HideNames = true;
                break;
        }
    }

    // Enables or disables every MeshRenderer in the player's hierarchy. Renderer types that are
    // not MeshRenderer, such as SkinnedMeshRenderer, keep their state.
    private void showPlayer(Player p, bool b)
    {
        var rs = p.GetComponentsInChildren<MeshRenderer>();
        foreach (var r in rs)
        {
            r.enabled = b;
        }
    }
}
