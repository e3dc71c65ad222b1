/*
 * Sets up a player game object for a character record. It rebuilds the input bindings on the
 * object's InputAdapter, initializes the Player with a new stat collection, sets movement values,
 * adds the player's commands and finally its skills. Gamepad bindings are added only when the
 * CONTROL_GAMEPAD preference is 1. Keyboard and mouse bindings are always added, so both kinds of
 * input can drive the same actions.
 */
using UnityEngine;

public static class PlayerSpawner
{
    public static void Init(DBCharacter character, GameObject go)
    {
        // create stat collection
        PlayerStatCollection statcoll = new PlayerStatCollection();

        // init components
        Player player = go.GetComponent<Player>();
        // The object must hold both a Player and an InputAdapter, since both are used directly.
        InputAdapter input = go.GetComponent<InputAdapter>();

        #region Mapping-Recreation
        #region Axis

        // Each binding maps a raw input name to an action name, and several bindings can feed one
        // action, as the gamepad axes below do for movement.
        input.addAction(new InputAdapter.Axis2Action()
        {
            Axis = "MoveH",
            Action = AdapterNames.AXIS_MOVING_HORIZONTAL
        });
        input.addAction(new InputAdapter.Axis2Action()
        {
            Axis = "MoveV",
            Action = AdapterNames.AXIS_MOVING_VERTICAL
        });

        //Gamepad Mapping
        if(PlayerPrefs.GetInt(AdapterNames.CONTROL_GAMEPAD, 0) == 1)
        {
            // The preference defaults to 0 when unset, so gamepad input stays off until 1 is
            // stored.
            input.addAction(new InputAdapter.Axis2Action()
            {
                Axis = "GamePadHorizontal0",
                Action = AdapterNames.AXIS_MOVING_HORIZONTAL
            });
            input.addAction(new InputAdapter.Axis2Action()
            {
                Axis = "GamePadVertical0",
                Action = AdapterNames.AXIS_MOVING_VERTICAL
            });
        }
        #endregion

        #region Attacks

        // Mouse button 0 is the primary attack and button 1 the secondary attack.
        input.addAction(new InputAdapter.MouseButtons2Action()
        {
            MouseButtons = new int[] { 0 },
            Action = AdapterNames.ACTION_ATTACK
        });
        input.addAction(new InputAdapter.MouseButtons2Action()
        {
            MouseButtons = new int[] { 1 },
            Action = AdapterNames.ACTION_SECONDARY_ATTACK
        });

        #endregion

        #region Buttons

        input.addAction(new InputAdapter.KeyCodes2Action()
        {
            KeyCodes = new KeyCode[] { KeyCode.F },
            Action = AdapterNames.ACTION_INTERACT
        });

        input.addAction(new InputAdapter.KeyCodes2Action()
        {
            KeyCodes = new KeyCode[] { KeyCode.LeftShift },
            Action = AdapterNames.ACTION_EVADE
        });

        input.addAction(new InputAdapter.KeyCodes2Action()
        {
            KeyCodes = new KeyCode[] { KeyCode.Space },
            Action = AdapterNames.ACTION_JUMP
        });
        //Gamepad mapping
        if (PlayerPrefs.GetInt(AdapterNames.CONTROL_GAMEPAD, 0) == 1)
        {
            // Gamepad buttons are read as axes named Button0 to Button3 and cover jump, evade,
            // attack and interact; the secondary attack has no gamepad binding.
            input.addAction(new InputAdapter.Axis2Action()
            {
                Axis = "Button0",
                Action = AdapterNames.ACTION_JUMP
            });
            input.addAction(new InputAdapter.Axis2Action()
            {
                Axis = "Button1",
                Action = AdapterNames.ACTION_EVADE
            });
            input.addAction(new InputAdapter.Axis2Action()
            {
                Axis = "Button2",
                Action = AdapterNames.ACTION_ATTACK
            });
            input.addAction(new InputAdapter.Axis2Action()
            {
                Axis = "Button3",
                Action = AdapterNames.ACTION_INTERACT
            });
        }
        #endregion
        #endregion

        // The Player gets its stat collection and character before the movement values and
        // commands are set; its speed of 4.35 is a little above the 4.0 base used for mobs.
        player.Init(statcoll, character);
        player.setMaxVelocity(10.0f);
        player.setJumpHeight(1.0f);
        player.setMoveSpeed(4.35f);
        player.setBaseColor(Color.white);

        // Seven commands are added, including SecondaryAttack, Interact, Evade and Respawn, which
        // mobs do not get.
        player.addCommand(CommandFactory.Instance.createObject("Move"));
        player.addCommand(CommandFactory.Instance.createObject("BaseAttack"));
        player.addCommand(CommandFactory.Instance.createObject("SecondaryAttack"));
        player.addCommand(CommandFactory.Instance.createObject("Interact"));
        player.addCommand(CommandFactory.Instance.createObject("Jump"));
        player.addCommand(CommandFactory.Instance.createObject("Evade"));
        player.addCommand(CommandFactory.Instance.createObject("Respawn"));
        
        // Skills are set up last, after every command is in place.
        player.initSkills();
    }
}
