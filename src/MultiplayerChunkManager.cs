/*
 * Moves chunk voxel data between client and server over Bolt. A client queues chunk indices
 * through RequestChunkFromServer and, on each request interval, sends a bounded batch of them in
 * an EventReceiveChunk. The server spawns meshless chunks for those indices, keeps a list per
 * connection, and on its own interval streams each requested chunk whose voxels are done as index,
 * length and compressed data. ReceivedChunkData on the client decodes that layout into the
 * matching chunk and removes it from ChunkManagerMP's requested set. Start picks the role once
 * from the session, and only that role's fields are created.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Bolt;
using Uniblocks;
using CielaSpike;

[BoltGlobalBehaviourAttribute]
public class MultiplayerChunkManager : GlobalEventListener
{


    public static MultiplayerChunkManager Instance;
    /// <summary>
    /// Server: chunks sent per connection per interval; client: indices per request event.
    /// </summary>
    private int m_maxChunksPerRequest;
    private float m_curRequestTime = 0.0f;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Pending chunks per client connection, filled by OnEvent and drained by sendChunksToClient;
    /// created only on the server.
    /// </summary>
    private Dictionary<BoltConnection, List<Chunk>> m_chunkRequestsServer;

    void Start()
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            m_chunkRequestsServer = new Dictionary<BoltConnection, List<Chunk>>();
            sendChunks = new List<Chunk>();
            m_maxChunksPerRequest = 10;
        }
        else
        {
            chunkIndicies = new List<Index>();
            m_chunkRequestsClient = new List<Index>();
            m_maxChunksPerRequest = CGlobals.NETWORK_MAX_CHUNKS_PER_REQUEST;
        }
        m_curRequestTime = CGlobals.NETWORK_REQUEST_TIME;
    }

    void Update()
    {
        if (GameVars.Session.IsServerOrSingleplayer)
            UpdateServer();
        else
            UpdateClient();
    }

    void UpdateServer()
    {
        // Counts down in-game time; each time it runs out, all connections are served and the
        // timer restarts.
        m_curRequestTime -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
        if (m_curRequestTime < 0)
        {
            m_curRequestTime = CGlobals.NETWORK_REQUEST_TIME;
            sendChunksToClient();
        }
    }

    /// <summary>
    /// Reused scratch list holding the chunks picked for one connection.
    /// </summary>
    private List<Chunk> sendChunks;

    void sendChunksToClient()
    {
        foreach (KeyValuePair<BoltConnection, List<Chunk>> p in m_chunkRequestsServer)
        {
            if (p.Value.Count == 0)
                continue;
            sendChunks.Clear();
            List<Chunk> curList = p.Value;
            int idx = 0;
            // Ready chunks are removed in place and the index advances only past unready ones, so
            // order is kept. Example: [A not done, B done, C done] sends B and C and leaves [A].
            while (idx < curList.Count)
            {
                if (sendChunks.Count >= m_maxChunksPerRequest)
                    break;
                if (curList[idx].VoxelsDone)
                {
                    sendChunks.Add(curList[idx]);
                    curList.RemoveAt(idx);
                }
                else
                {
                    ++idx;
                }
            }
            if (sendChunks.Count == 0)
                continue;

            foreach (Chunk i in sendChunks)
            {
                // Packet layout: chunk index, which the client reads as three ints, then the
                // compressed length as an int, then the compressed bytes; ReceivedChunkData reads
                // them in this order.
                MemoryStream ms = new MemoryStream();
                i.Lifetime = 0f;
                CUtils.WriteToStream(ms, i.ChunkIndex);
                MemoryStream compressed = ChunkDataFiles.CompressData(i);
                CUtils.WriteToStream(ms, (int)compressed.Length);
                CUtils.CopyStream(compressed, ms, new byte[4096]);
                MultiplayerGameManager.StreamBytes(p.Key, MultiplayerGameManager.ChunkDataChannel, ms.ToArray());
            }
        }
    }

    /// <summary>
    /// Clients ignore the event; on the server each index is spawned meshless if missing and added
    /// once to the sender's list.
    /// </summary>
    public override void OnEvent(EventReceiveChunk evnt)
    {
        if (GameVars.Session.IsClient)
            return;
        List<Chunk> cList;
        if (!m_chunkRequestsServer.TryGetValue(evnt.RaisedBy, out cList))
        {
            cList = new List<Chunk>();
            m_chunkRequestsServer[evnt.RaisedBy] = cList;
        }
        Index[] arr = ((ChunkListToken)evnt.ChunkPositions).ChunkList;
        for (int i = 0; i < arr.Length; i++)
        {
            Chunk c = ChunkManagerMP.SpawnMeshlessChunk(arr[i]);
            c.Lifetime = 0.0f;
            if (!cList.Contains(c))
                cList.Add(c);
        }
    }

    private List<Index> m_chunkRequestsClient;

    private void UpdateClient()
    {
        // The request timer only counts down while requests are pending; sendChunkRequestToServer
        // resets it.
        if (m_chunkRequestsClient.Count == 0)
            return;
        m_curRequestTime -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
        if (m_curRequestTime < 0)
        {
            sendChunkRequestToServer();
        }
    }

    public void ReceivedChunkData(MemoryStream ms)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
            return;
        int x = CUtils.ReadFromStreamInt(ms);
        int y = CUtils.ReadFromStreamInt(ms);
        int z = CUtils.ReadFromStreamInt(ms);
        int lenght = CUtils.ReadFromStreamInt(ms);
        MemoryStream compressedData = new MemoryStream();
        // Only the stated number of bytes is copied, so this must match the layout written by
        // sendChunksToClient.
        if (lenght > 0)
            CUtils.CopyStream(ms, compressedData, new byte[4096], lenght);
        Chunk c = ChunkManagerMP.GetChunk(x, y, z);
        if (c == null)
        {
            c = ChunkManagerMP.SpawnMeshlessChunk(x, y, z);
        }
        if (c == null)
        {
            Debug.LogWarning("Chunk is null :o that shouldn't happen!");
            return;
        }

        // Rewinds after the copy, which left the position at the end, so decompression reads from
        // the start.
        compressedData.Position = 0;
        ChunkDataFiles.DecompressData(c, compressedData);
        // Removing it from the requested table keeps ChunkManagerMP's timeout check from flagging
        // it.
        ChunkManagerMP.removeRequestedChunk(c);
    }

    public void RequestChunkFromServer(Index chunk)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
            return;
        // Indices are queued as given, without filtering duplicates.
        m_chunkRequestsClient.Add(chunk);
    }

    private List<Index> chunkIndicies;

    void sendChunkRequestToServer()
    {
        m_curRequestTime = CGlobals.NETWORK_REQUEST_TIME;
        chunkIndicies.Clear();
        // Takes indices from the front; null entries are dropped but still leave the queue.
        // Example: 25 queued with a limit of 10 sends 10 now and the other 15 over later
        // intervals.
        while (chunkIndicies.Count < m_maxChunksPerRequest && m_chunkRequestsClient.Count > 0)
        {
            if (m_chunkRequestsClient[0] != null)
                chunkIndicies.Add(m_chunkRequestsClient[0]);
            m_chunkRequestsClient.RemoveAt(0);
        }

        if (chunkIndicies.Count == 0)
            return;

        EventReceiveChunk evnt = EventReceiveChunk.Create(ReliabilityModes.ReliableOrdered);
        ChunkListToken list = new ChunkListToken();
        list.ChunkList = chunkIndicies.ToArray();
        evnt.ChunkPositions = list;
        evnt.Send();
    }

    public void SendPlaceBlock(VoxelInfo info, ushort data)
    {
    }

    public void SendChangeBlock(VoxelInfo info, ushort data)
    {
    }


}
