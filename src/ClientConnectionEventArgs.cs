/*
 * Event arguments that carry the Bolt connection of a client that has just connected.
 */
using System;

public class ClientConnectionEventArgs : System.EventArgs {
    public BoltConnection Connection;
    public ClientConnectionEventArgs(BoltConnection bc) {
        Connection = bc;
    }
}
