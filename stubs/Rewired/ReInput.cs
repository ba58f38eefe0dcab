// Stand-in for the input package (Rewired): every player's actions read the Input stand-in, the action name being
// the Input button/axis name (Input.SetButton("Cancel", true) makes GetButtonDown("Cancel") true that frame).
using System.Collections.Generic;

namespace Rewired
{
    public static class ReInput
    {
        static readonly PlayerHelper playerHelper = new PlayerHelper();

        public static bool isReady { get { return true; } }
        public static PlayerHelper players { get { return playerHelper; } }

        public sealed class PlayerHelper
        {
            readonly List<Player> list = new List<Player>();

            // Players are made on first request and kept, so each id always gives the same Player.
            public Player GetPlayer(int playerId)
            {
                if (playerId < 0)
                {
                    UnityEngine.Debug.LogError("Rewired: invalid player id " + playerId);
                    return null;
                }
                while (list.Count <= playerId) list.Add(new Player(list.Count));
                return list[playerId];
            }

            public int playerCount { get { return list.Count; } }
            public IList<Player> GetPlayers() { return list.AsReadOnly(); }
        }
    }

    public class Player
    {
        readonly int m_Id;

        internal Player(int id) { m_Id = id; }

        public int id { get { return m_Id; } }
        public string name { get { return "Player" + m_Id; } }

        public bool GetButtonDown(string actionName) { return UnityEngine.Input.GetButtonDown(actionName); }
        public bool GetButton(string actionName) { return UnityEngine.Input.GetButton(actionName); }
        public bool GetButtonUp(string actionName) { return UnityEngine.Input.GetButtonUp(actionName); }
        public float GetAxis(string actionName) { return UnityEngine.Input.GetAxis(actionName); }
    }
}
