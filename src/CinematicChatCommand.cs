/// <summary>
/// Developer command for camera effects on the main camera's CameraController. The rotate
/// subcommand adds a CameraRotator component, or reuses an existing one, and sets its speed. The
/// stopeffects subcommand destroys that component if it is present.
/// </summary>
[ChatCommand(new string[] { "cinematic" }, "", EServerRank.Developer)]
public class CinematicChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    {
        if (args.Length == 0)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine("/{0} stopeffects");
            sb.AppendLine("/{0} rotate [number]");

            this.SendResponse(sb.ToString(), this.CurCommand);
            return;
        }

        // Looked up once before the switch, and each branch checks it for null before use.
        CameraController cam = UnityEngine.Camera.main.GetComponent<CameraController>();

        switch (args[0])
        {
            case "stopeffects":

                if (cam == null)
                {
                    this.SendErrorResponse("Was not able to find CameraController ...");
                    break;
                }

                CameraRotator rotator = cam.GetComponent<CameraRotator>();
                if (rotator != null)
                {
                    UnityEngine.Object.Destroy(rotator);
                }

                this.SendResponse("Removed all active cinemtatic effects.");

                break;

            case "rotate":

                if (cam == null)
                {
                    this.SendErrorResponse("Was not able to find CameraController ...");
                    break;
                }

                CameraRotator rot = cam.GetComponent<CameraRotator>();
                if (rot == null)
                {
                    // Reusing an existing rotator means a second rotate call only changes the
                    // speed.
                    rot = cam.gameObject.AddComponent<CameraRotator>();
                }

                // TryParse writes straight into Speed and leaves 0 there on failure, so the
                // fallback restores 1.0. A missing argument also gives 1.0.
                if (args.Length < 2 || !float.TryParse(args[1], out rot.Speed))
                {
                    rot.Speed = 1.0f;
                }

                this.SendResponse("Added rotation effect with speed {0}.", rot.Speed);

                break;

            default:

                this.SendErrorResponse("Unknown subcommand {0}!", args[0]);
                break;
        }
    }
}
