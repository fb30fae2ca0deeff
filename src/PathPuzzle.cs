using UnityEngine;

namespace Realm
{
    /// <summary>
    /// The falaj puzzle: turn each channel so water runs from the inlet all
    /// the way to the outlet. A 5x4 board, every tile a channel in some
    /// orientation, and you click them to turn which way they face.
    /// </summary>
    public static class PathPuzzle
    {
        /// <summary>
        /// Tiles are indexed [column, row]. The inlet is on the left wall and the outlet on the
        /// right wall.
        /// </summary>
        const int Cols = 5, Rows = 4;
        // Bit per side a tile opens to.
        const int N = 1, E = 2, S = 4, W = 8;

        /// <summary>
        /// Each tile is a mask of N/E/S/W bits. A null array means the puzzle is closed, and Draw
        /// returns false.
        /// </summary>
        static int[,] tiles; // 0 when closed
        static int inRow, outRow;
        static System.Action onSolved;
        public static bool Open_ => tiles != null;

        public static void Open(System.Action solved)
        {
            onSolved = solved;
            solvedAt = -1;
            tiles = new int[Cols, Rows];
            // Guarantee a path first, then fill everything else with random
            // channels.
            inRow = Random.Range(0, Rows);
            outRow = Random.Range(0, Rows);
            // Carve a path: pick a random route that always has a way out, by
            // walking forward and occasionally stepping up or down a row.
            int c = 0, r = inRow;
            int side = W; // we enter from the left wall
            var seen = new System.Collections.Generic.HashSet<int>();
            while (true)
            {
                // The key c*10+r is unique only while Rows stays at 10 or below.
                seen.Add(c * 10 + r);
                int exit;
                // In the last column the path heads vertically toward outRow and then exits east.
                // Cells above or below it in that column are never carved twice, because the walk
                // only moves toward the outlet.
                if (c == Cols - 1 && r == outRow) exit = E; // the outlet channel
                else if (c == Cols - 1) exit = (r < outRow) ? S : N;
                else
                {
                    // E is listed twice, so moving forward is at least as likely as turning. N or
                    // S is offered only onto a row not yet visited, so the path never crosses
                    // itself.
                    var opts = new System.Collections.Generic.List<int> { E, E };
                    if (r > 0 && !seen.Contains(c * 10 + r - 1)) opts.Add(N);
                    if (r < Rows - 1 && !seen.Contains(c * 10 + r + 1)) opts.Add(S);
                    exit = opts[Random.Range(0, opts.Count)];
                }
                // side is the wall the water entered through, so the tile opens both to where the
                // water came from and to where it leaves.
                tiles[c, r] = side | exit;
                if (exit == E && c == Cols - 1) break;
                if (exit == E) { c++; side = W; }
                else if (exit == N) { r--; side = S; }
                else { r++; side = N; }
            }
            // The rest: random straights, corners and a tee.
            int[] pool = { N|S, E|W, N|E, E|S, S|W, W|N, N|E|S };
            for (int a = 0; a < Cols; a++)
                for (int b = 0; b < Rows; b++)
                    if (tiles[a, b] == 0) tiles[a, b] = pool[Random.Range(0, pool.Length)];
            // Now scramble: spin each tile a random number of times, and do it
            // again while the board still happens to be solved.
            int guard = 0;
            // Repeats until the board is unsolved. A pass can leave tiles unrotated, so the first
            // scramble may still connect.
            do
            {
                for (int a = 0; a < Cols; a++)
                    for (int b = 0; b < Rows; b++)
                        for (int t = Random.Range(0, 4); t > 0; t--) tiles[a, b] = Turn(tiles[a, b]);
            } while (Solved());
            RealmAudio.Play(Sfx.Click);
        }

        /// <summary>
        /// Rotates the mask one quarter-turn clockwise, N-&gt;E-&gt;S-&gt;W-&gt;N. Example: N|E (3)
        /// becomes E|S (6), and W (8) wraps to N (1).
        /// </summary>
        static int Turn(int m) => ((m << 1) | (m >> 3)) & 0xF;

        /// <summary>
        /// Breadth-first search from the inlet tile. Two tiles connect only when both open toward
        /// each other.
        /// </summary>
        static bool Solved()
        {
            // Water is poured in at the inlet: it flows into the inlet tile's
            // open side and must find a way all the way to the outlet tile.
            if ((tiles[0, inRow] & W) == 0) return false; // the wall blocks the inlet
            var q = new System.Collections.Generic.Queue<Vector2Int>();
            var seen = new System.Collections.Generic.HashSet<Vector2Int>();
            q.Enqueue(new Vector2Int(0, inRow));
            seen.Add(new Vector2Int(0, inRow));
            while (q.Count > 0)
            {
                var c = q.Dequeue();
                int t = tiles[c.x, c.y];
                void Go(int bit, int dx, int dy, int backBit)
                {
                    var n = new Vector2Int(c.x + dx, c.y + dy);
                    if ((t & bit) == 0 || n.x < 0 || n.x >= Cols || n.y < 0 || n.y >= Rows
                        || seen.Contains(n) || (tiles[n.x, n.y] & backBit) == 0) return;
                    seen.Add(n); q.Enqueue(n);
                }
                // The outlet tile must also open east onto the right wall, not merely be reached.
                if (c.x == Cols - 1 && c.y == outRow && (t & E) != 0) return true;
                Go(N, 0, -1, S); Go(S, 0, 1, N); Go(E, 1, 0, W); Go(W, -1, 0, E);
            }
            return false;
        }

        public static bool Draw(float s)
        {
            if (tiles == null) return false;
            // Dim the rest of the screen behind the puzzle, except while the panel is minimised.
            if (!RealmHUD.Minimised("puzzle")) UIKit.Fill(new Rect(0, 0, Screen.width, Screen.height), new Color(0, 0, 0, 0.35f));
            float sz = 92 * s;
            float panelW = Cols * sz + 80 * s;
            float panelH = Rows * sz + 170 * s;
            var r = new Rect(Screen.width / 2f - panelW / 2, Screen.height / 2f - panelH / 2, panelW, panelH);
            RealmHUD.TabTitle("puzzle", "Open the falaj");
            // While minimised it stays open, undrawn; a close from its tab shuts it as "Not now" does.
            if (!RealmHUD.Frame("puzzle", ref r, out bool close, out _)) { if (close) { tiles = null; onSolved = null; } return !close; }
            UIKit.Panel(r);
            RealmHUD.Chrome("puzzle", r);
            L.Label(new Rect(r.x, r.y + 16 * s, panelW, 30 * s), "Open the falaj", UIKit.Style(20, UIKit.Accent2, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold));
            L.Label(new Rect(r.x, r.y + 46 * s, panelW, 20 * s), "Click the channels to turn them, until water runs from the inlet to the outlet.", UIKit.Style(12, UIKit.Text2, TextAnchor.MiddleCenter));
            bool done = solvedAt >= 0;
            Color water = done ? new Color(0.35f, 0.75f, 1) : new Color(0.75f, 0.68f, 0.55f);
            float ox = r.x + 40 * s, oy = r.y + 84 * s;
            // in and out markers on the left wall and right wall
            UIKit.Fill(new Rect(ox - 30 * s, oy + inRow * sz + sz * .42f, 30 * s, sz * .16f), new Color(.35f, .75f, 1));
            UIKit.Fill(new Rect(ox + Cols * sz, oy + outRow * sz + sz * .42f, 30 * s, sz * .16f), done ? new Color(.35f, .75f, 1) : UIKit.Text3);
            for (int c = 0; c < Cols; c++) for (int rr = 0; rr < Rows; rr++)
            {
                var cell = new Rect(ox + c * sz + 3 * s, oy + rr * sz + 3 * s, sz - 6 * s, sz - 6 * s);
                bool hv = cell.Contains(Event.current.mousePosition);
                UIKit.Card(cell, false, hv && !done);
                int t = tiles[c, rr];
                // the channel, drawn as heavy bars from the centre to each open side
                float bw = sz * 0.16f;
                var core = new Rect(cell.center.x - bw / 2, cell.center.y - bw / 2, bw, bw);
                UIKit.Fill(core, water);
                if ((t & N) != 0) UIKit.Fill(new Rect(core.x, cell.y, bw, core.y - cell.y), water);
                if ((t & S) != 0) UIKit.Fill(new Rect(core.x, core.yMax, bw, cell.yMax - core.yMax), water);
                if ((t & W) != 0) UIKit.Fill(new Rect(cell.x, core.y, core.x - cell.x, bw), water);
                if ((t & E) != 0) UIKit.Fill(new Rect(core.xMax, core.y, cell.xMax - core.xMax, bw), water);
                // Once solved, tiles no longer respond to clicks, so the solution cannot be undone
                // before claiming.
                if (!done && GUI.Button(cell, GUIContent.none, GUIStyle.none))
                {
                    tiles[c, rr] = Turn(t);
                    RealmAudio.Play(Sfx.Click);
                    if (Solved()) { solvedAt = Time.unscaledTime; RealmAudio.Play(Sfx.Pickup); }
                }
            }
            var btn = new Rect(r.center.x - 110 * s, r.yMax - 62 * s, 220 * s, 42 * s);
            if (done)
            {
                // The callback is taken into a local and the state cleared first, so the callback
                // can reopen the puzzle without its new state being wiped.
                if (UIKit.GoldButton(btn, "Claim the reward")) { var cb = onSolved; tiles = null; onSolved = null; cb?.Invoke(); }
            }
            else if (UIKit.GhostButton(btn, "Not now")) { tiles = null; onSolved = null; }
            // Clicks outside the panel are consumed so they do not reach the world behind it.
            if (Event.current.type == EventType.MouseDown && !r.Contains(Event.current.mousePosition)) Event.current.Use();
            return true;
        }
        static float solvedAt = -1;
    }
}
