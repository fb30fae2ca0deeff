/*
 * Draws the screens before play: a timed intro where two swords clash, the sign-in, create-account
 * and password-reset panel with its update banner and terms window, and the map window. DrawIntro
 * runs on its own clock, using DrawLine for its crack, and sets introDone when it ends or is
 * skipped. DrawLogin keeps all form state in fields across GUI passes, and each successful sign-in
 * path ends in AfterSignIn, which reloads the save slots through RefreshSaves and shows the hero
 * list. Remote calls for password reset and online sign-in finish in callbacks that write the same
 * fields the next GUI pass reads.
 */
using System;
using UnityEngine;

namespace Realm
{
    public partial class RealmHUD : MonoBehaviour
    {
        // Introduction: two swords meet over the KLD.
        private void DrawIntro()
        {
            // Any of these launch flags ends the intro on its first call unless forceIntro is set,
            // so those runs go straight to the next screen.
            var args = Environment.GetCommandLineArgs();
            if (!forceIntro && Array.Exists(args, a => a == "-realmSmokeTest" || a == "-realmShots"
                || a == "-realmBossTest" || a == "-realmPerf" || a == "-nointro")) { introDone = true; return; }
            // A negative introStart means the clock has not started, and the first call stamps it;
            // unscaled time keeps the pace the same whatever the game's time scale.
            if (introStart < 0) introStart = Time.unscaledTime;
            float t = Time.unscaledTime - introStart;
            // With ReduceMotion the intro lasts 1.6 seconds instead of IntroLength; once t reaches
            // the length it marks itself done and draws nothing more.
            float length = RealmSettings.ReduceMotion ? 1.6f : IntroLength;
            if (t >= length) { introDone = true; return; }

            var ev = Event.current;
            // Any key skips at once, but a mouse press only counts after the first 0.2 seconds.
            bool skip = ev.type == EventType.KeyDown || (ev.type == EventType.MouseDown && t > 0.2f);
            // The swords meet and the rings burst at 45% of the screen height. The shake below
            // runs from 1.1 to 1.55 seconds, its amplitude falling linearly from 10 to 0; at t =
            // 1.325 the factor is 1 - 0.225/0.45 = 0.5, so each axis moves at most 5 times s.
            float W = Screen.width, H = Screen.height, cx = W / 2, cy = H * .45f;

            // Screen shake on impact.
            Vector2 shake = (t > 1.1f && t < 1.55f && !RealmSettings.ReduceMotion)
                ? new Vector2(Mathf.Sin(t * 90f), Mathf.Cos(t * 77f)) * (1f - (t - 1.1f) / .45f) * 10f * s
                : Vector2.zero;

            // Painted first on each call so every later layer draws over black.
            UIKit.Fill(new Rect(0, 0, W, H), Color.black);
            // Rising light from below.
            float rise = Mathf.Clamp01(t / 1.1f);
            for (int i = 0; i < 6; i++)
            {
                // Six circles with radii of 120 to 470 before scaling grow from 60% to full size
                // as rise goes from 0 to 1 over 1.1 seconds; each adds up to 0.035 alpha, so the
                // overlap brightens toward the centre.
                float r = (120 + i * 70) * s * (.6f + rise * .4f);
                UIKit.Circle(new Rect(cx - r, cy - r, r * 2, r * 2), UIKit.A(Gold, rise * .035f));
            }

            // The two swords close in from left and right.
            float u = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 1.1f));
            float icon = 360f * s;
            // Turns from pale steel to GoldHi over the half second after impact, since (t - 1.1) *
            // 2 reaches 1 at t = 1.6.
            Color iconCol = Color.Lerp(new Color(.85f, .88f, .92f), GoldHi, Mathf.Clamp01((t - 1.1f) * 2f));
            for (int side = -1; side <= 1; side += 2)
            {
                // side is -1, then +1. Each sword eases from 70% of the width off centre to 40
                // units off centre as u smooth-steps to 1 by t = 1.1; the left one starts at cx -
                // 0.7W = -0.2W, beyond the left edge.
                float x = Mathf.Lerp(cx + side * W * .7f, cx + side * 40 * s, u) + shake.x;
                var r = new Rect(x - icon / 2, cy - icon / 2 + shake.y, icon, icon);
                // The matrix is saved and restored around the rotation so later drawing is not
                // turned; the left sword is drawn upright and the right one rotated 90 degrees
                // about its centre.
                var m = GUI.matrix;
                GUIUtility.RotateAroundPivot(side < 0 ? 0 : 90, r.center);
                UIKit.DrawIcon(r, "broadsword", iconCol);
                GUI.matrix = m;
            }

            // The moment: a flash, a crack across the spot, rings out.
            if (t >= 1.1f)
            {
                // introImpact latches so the impact sounds play once, since OnGUI calls this
                // several times per frame and every frame after 1.1 seconds.
                if (!introImpact)
                {
                    introImpact = true;
                    RealmAudio.Play(Sfx.RexStomp, 1f, .05f);
                    RealmAudio.Play(Sfx.Blink, 1f, .05f);
                }
                // p is seconds since impact; the crack's alpha is 1 - 2p, so it is gone at p =
                // 0.5.
                float p = t - 1.1f;
                if (p < .5f)
                {
                    var crack = new Color(1f, .97f, .84f, 1f - p * 2f);
                    Vector2 last = new Vector2(cx + 30 * s, 0);
                    // Reseeding with a fixed value on each call gives the same jagged path every
                    // frame, so the crack holds still while it fades.
                    UnityEngine.Random.InitState(7);
                    for (int i = 0; i < 9; i++)
                    {
                        // Nine segments run from the top of the screen down to cy, each end
                        // jittered up to 60 units either side of centre; the width tapers from 5
                        // to 5 × (1 - 8/12) on the last.
                        var to = new Vector2(cx + UnityEngine.Random.Range(-60f, 60f) * s, cy * (i + 1) / 9f);
                        DrawLine(last + shake, to + shake, 5f * s * (1 - i / 12f), crack);
                        last = to;
                    }
                }
                for (int i = 0; i < 14; i++)
                {
                    // 14 sparks at 25.7-degree steps span nearly the full circle (14 × 25.7 =
                    // 359.8); each flies at its own speed, is squashed to 70% vertically, drops by
                    // p² × 120 and fades out by p ≈ 0.71.
                    float ang = i * 25.7f * Mathf.Deg2Rad;
                    float d = p * (260 + i * 18) * s;
                    float a = Mathf.Clamp01(1f - p * 1.4f);
                    var c = new Vector2(cx + Mathf.Cos(ang) * d, cy + Mathf.Sin(ang) * d * .7f + p * p * 120 * s);
                    UIKit.Diamond(new Rect(c.x - 4 * s, c.y - 4 * s, 8 * s, 8 * s), UIKit.A(GoldHi, a));
                }
                // The white flash starts at 90% opacity and is gone by p = 0.35; it is drawn last
                // in this block so it covers the swords and sparks.
                UIKit.Fill(new Rect(0, 0, W, H), new Color(1, 1, 1, Mathf.Clamp01(1f - p / .35f) * .9f));
            }

            // Title and tagline.
            if (t > 1.6f)
            {
                // on ramps from 0 to 1 between 1.6 and 2.3 seconds and sets the alpha of the mark,
                // title and tagline; introChime plays the chime once, as introImpact does for the
                // impact.
                float on = Mathf.Clamp01((t - 1.6f) / .7f);
                if (!introChime) { introChime = true; RealmAudio.Play(Sfx.LevelUp, 1f, .05f); }
                // mark may be null; GUI.color is set for the fade and then put back so later
                // drawing keeps its colour.
                if (mark != null)
                {
                    var prev = GUI.color;
                    GUI.color = new Color(1, 1, 1, on);
                    GUI.DrawTexture(new Rect(cx - 60 * s, cy + 150 * s, 120 * s, 120 * s), mark, ScaleMode.ScaleToFit);
                    GUI.color = prev;
                }
                UIKit.Shadowed(new Rect(0, cy + 280 * s, W, 60 * s), UIKit.Caps("Realm"), St(52, UIKit.A(GoldHi, on), TextAnchor.MiddleCenter, UIKit.Face.DisplayBold));
                L.Label(new Rect(0, cy + 340 * s, W, 24 * s), UIKit.Caps("League of the Deep"), St(13, UIKit.A(UIKit.Text2, on), TextAnchor.MiddleCenter, UIKit.Face.Bold));
            }

            // Skip.
            if (t > length - .5f)
                UIKit.Fill(new Rect(0, 0, W, H), new Color(0, 0, 0, Mathf.Clamp01((t - (length - .5f)) / .5f) * .6f));
            // Before this, the last half second darkens the screen up to 60% black; the skip hint
            // is drawn on every call.
            L.Label(new Rect(W - 160 * s, H - 46 * s, 140 * s, 24 * s), "Skip  ›", St(13, UIKit.A(UIKit.Text2, .8f), TextAnchor.MiddleRight, UIKit.Face.Bold));
            // Using the event keeps other controls from also acting on the same key or click.
            if (skip) { introDone = true; ev.Use(); }
        }

        /// <summary>
        /// Draws a thick segment as a filled rect: the GUI is rotated about a by the segment's
        /// angle, the rect runs len along the turned x axis, centred on the line by half the width,
        /// and the matrix is restored; from (0,0) to (0,10) the angle is 90 degrees and len is 10.
        /// </summary>
        private void DrawLine(Vector2 a, Vector2 b, float width, Color c)
        {
            var d = b - a;
            float len = d.magnitude;
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            var m = GUI.matrix;
            GUIUtility.RotateAroundPivot(ang, a);
            UIKit.Fill(new Rect(a.x, a.y - width / 2, len, width), c);
            GUI.matrix = m;
        }

        // Account pages: a panel, and fields with a hint line.
        private GUIStyle FieldStyle()
        {
            // A fresh style on each call, with left padding that scales and right padding fixed at
            // 10 pixels.
            return new GUIStyle(St(14.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold)) { padding = new RectOffset((int)(14 * s), 10, 0, 0) };
        }

        /// <summary>
        /// Draws a labelled pill field and returns the edited text, which callers assign back to
        /// their own field on each GUI pass; with a name, the border turns gold while that control
        /// has focus.
        /// </summary>
        private string Field(Rect r, string label, string value, string placeholder, bool password = false, string name = null)
        {
            L.Label(new Rect(r.x, r.y - 18 * s, r.width, 16 * s), label, St(11, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            bool focused = name != null && GUI.GetNameOfFocusedControl() == name;
            UIKit.Pill(r, UIKit.A(UIKit.Bg0, .8f), focused ? UIKit.A(Gold, .9f) : UIKit.Line2);
            // The name must be set immediately before the text field so it attaches to that
            // control.
            if (name != null) GUI.SetNextControlName(name);
            // Null input shows as empty, typing is capped at 64 characters, and password mode
            // masks with bullets; the result is therefore never null.
            string v = password
                ? GUI.PasswordField(r, value ?? "", '•', 64, FieldStyle())
                : GUI.TextField(r, value ?? "", 64, FieldStyle());
            // The dimmer placeholder is drawn over the field only while it is empty, indented to
            // line up with the padded text.
            if (string.IsNullOrEmpty(v))
                L.Label(new Rect(r.x + 16 * s, r.y, r.width, r.height), placeholder, St(13.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body));
            return v;
        }

        /// <summary>
        /// loginTab 0 is sign-in, where forgotStep 1 or 2 swaps in the reset flow, and any other
        /// value is account creation. loginMsg holds the single error or status line; tab and step
        /// changes clear it.
        /// </summary>
        private void DrawLogin()
        {
            Vignette(.42f);
            UpdateCheck.Ask();
            // One tidy banner for a new release. One button: download, unzip
            // and restart all happen on their own (see SelfUpdate).
            if (UpdateCheck.Newer)
            {
                var ur = Block(new Rect(Screen.width / 2 - 300 * s, 18 * s, 600 * s, 52 * s));
                UIKit.Panel(ur, 1f, true);
                // The download starts on the first pass that finds a supported updater Idle; later
                // passes see another state and do not start it again.
                if (SelfUpdate.Supported && SelfUpdate.Now == SelfUpdate.State.Idle) SelfUpdate.Begin();
                var st = SelfUpdate.Now;
                // Follows the updater state: failure with its error, ready, unpacking, downloading
                // with date and percent, otherwise the plain notice; Progress 0.42 shows
                // "downloading 42%".
                string msg =
                    st == SelfUpdate.State.Failed ? "<b>Update failed.</b> " + SelfUpdate.Error :
                    st == SelfUpdate.State.Ready ? "<b>The new version is ready.</b> Restart to play it." :
                    st == SelfUpdate.State.Unpacking ? "<b>Updating Realm</b>  ·  unpacking…" :
                    st == SelfUpdate.State.Downloading ? string.Format("<b>Updating Realm</b> ({0})  ·  downloading {1:0}%", UpdateCheck.When, SelfUpdate.Progress * 100f) :
                    "<b>A new version of Realm is out</b> (" + UpdateCheck.When + "). Download it to play with everyone.";
                L.Label(new Rect(ur.x + 18 * s, ur.y, ur.width - 200 * s, ur.height), msg, St(13f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body, true));
                if (st == SelfUpdate.State.Downloading)
                    UIKit.Bar(new Rect(ur.x + 18 * s, ur.yMax - 9 * s, ur.width - 200 * s, 4 * s), SelfUpdate.Progress, UIKit.Ember, UIKit.Accent2, -1);
                // Ready offers a restart, while failure or no self-update support offers
                // UpdateCheck.Open; other states show no button.
                if (st == SelfUpdate.State.Ready)
                {
                    if (UIKit.GoldButton(new Rect(ur.xMax - 170 * s, ur.y + 10 * s, 156 * s, 32 * s), "Restart to update")) SelfUpdate.Restart();
                }
                else if (st == SelfUpdate.State.Failed || !SelfUpdate.Supported)
                {
                    if (UIKit.GoldButton(new Rect(ur.xMax - 170 * s, ur.y + 10 * s, 156 * s, 32 * s), "Get the update")) UpdateCheck.Open();
                }
            }

            // The masthead.
            float w = Screen.width, x = w*.30f;
            // The masthead is centred at 30% of the width and the panel at 66%, so they sit side
            // by side.
            if (mark != null) GUI.DrawTexture(new Rect(x - 70 * s, Screen.height * .22f, 140 * s, 140 * s), mark, ScaleMode.ScaleToFit);
            UIKit.Shadowed(new Rect(x - 300 * s, Screen.height * .22f + 150 * s, 600 * s, 70 * s), UIKit.Caps("Realm"), St(58, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold));
            L.Label(new Rect(x - 300 * s, Screen.height * .22f + 218 * s, 600 * s, 24 * s), UIKit.Caps("League of the Deep"), St(13, UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Bold));
            Ornament(x, Screen.height * .22f + 258 * s, 260 * s);
            L.Label(new Rect(x - 220 * s, Screen.height * .22f + 274 * s, 440 * s, 44 * s), "Abu Dhabi, seen through an older story. The Deep is stirring beneath KLD tonight.", St(13.5f, UIKit.Text2, TextAnchor.UpperCenter, UIKit.Face.Body, true));

            // The panel. While the settings sheet or the terms window lies over it, it takes no clicks.
            GUI.enabled = !showSettings && !showTerms;
            // The create tab has more rows, so its panel is 716 tall against 592; both are centred
            // vertically.
            float pw = 470 * s, ph = (loginTab == 0 ? 592 : 716) * s;
            var p = Block(new Rect(w * .66f - pw/2, Screen.height/2 - ph/2, pw, ph));
            UIKit.Panel(p);
            float iw = p.width - 64 * s, ix = p.x + 32 * s, y = p.y + 26 * s;
            int newTab = UIKit.Segmented(new Rect(ix, y, iw, 40 * s), new[] { "Sign in", "Create account" }, loginTab);
            // Switching tabs drops the old message so an error from one form does not show on the
            // other.
            if (newTab != loginTab) { loginTab = newTab; loginMsg = null; }
            y += 70 * s;
            // True on an Enter key-down in this pass; both the sign-in and create branches treat
            // it like their gold button.
            bool go = Event.current.type == EventType.KeyDown && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter);

            if (loginTab == 0 && forgotStep > 0)
            {
                L.Label(new Rect(ix, y - 14 * s, iw, 20 * s), "Reset your password", St(15, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                y += 26 * s;
                if (forgotStep == 1)
                {
                    inUser = Field(new Rect(ix, y, iw, 44 * s), "Username", inUser, "Your Realm username", false, "fUser");
                    y += 58 * s;
                    // The button is drawn before the busy and empty-name checks so it still reads
                    // "Sending…" while a request is out; forgotBusy blocks a second request.
                    if (UIKit.GoldButton(new Rect(ix, y, iw, 48 * s), forgotBusy ? "Sending…" : "Send me a code") && !forgotBusy && !string.IsNullOrWhiteSpace(inUser))
                    {
                        forgotBusy = true; loginMsg = null;
                        // When the reply arrives, the callback moves to step 2 and keeps the reply
                        // as the note above the code field.
                        RealmSupport.Forgot(inUser.Trim(), delegate(string msg) { forgotBusy = false; forgotStep = 2; forgotNote = msg; });
                    }
                    y += 58 * s;
                }
                else
                {
                    L.Label(new Rect(ix, y - 8 * s, iw, 34 * s), forgotNote, St(12, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                    y += 34 * s;
                    fCode = Field(new Rect(ix, y, iw, 40 * s), "Code", fCode, "Six digits", false, "fCode");
                    y += 62 * s;
                    fPass = Field(new Rect(ix, y, iw / 2 - 5 * s, 40 * s), "New password", fPass, "8+ characters", true, "fPass");
                    fConfirm = Field(new Rect(ix + iw / 2 + 5 * s, y, iw / 2 - 5 * s, 40 * s), "Confirm", fConfirm, "Again", true, "fConfirm");
                    y += 54 * s;
                    if (UIKit.GoldButton(new Rect(ix, y, iw, 48 * s), forgotBusy ? "Saving…" : "Set new password") && !forgotBusy)
                    {
                        // Checked locally before any request: at least 8 characters first, then
                        // both entries equal.
                        if ((fPass ?? "").Length < 8) loginMsg = "Use at least 8 characters.";
                        else if (fPass != fConfirm) loginMsg = "The passwords don't match.";
                        else
                        {
                            forgotBusy = true; loginMsg = null;
                            // Name and password are copied now, so the callback uses what was sent
                            // even if the fields change meanwhile.
                            string u = inUser.Trim(), np = fPass;
                            RealmSupport.Reset(u, (fCode ?? "").Trim(), np, delegate(string msg)
                            {
                                forgotBusy = false;
                                // No reply text is success; any other reply is shown as an error,
                                // and on success the player is signed in with the new password.
                                if (msg == null)
                                {
                                    forgotStep = 0;
                                    inPass = "";
                                    // The new password is stored locally before the same pair
                                    // signs in; AfterSignIn runs only if that sign-in returns no
                                    // message.
                                    Accounts.SetPassword(u, np);
                                    loginMsg = Accounts.SignIn(u, np, true);
                                    if (loginMsg == null) AfterSignIn();
                                }
                                else loginMsg = msg;
                            });
                        }
                    }
                    y += 58 * s;
                }
                // Leaving the flow returns to step 0 but keeps the typed username.
                if (UIKit.Link(new Rect(ix, y, iw, 22 * s), "Back to sign in", TextAnchor.MiddleCenter)) { forgotStep = 0; loginMsg = null; }
                y += 30 * s;
            }
            else if (loginTab == 0)
            {
                // Field never returns null, so only the first draw fills in the last user; after
                // that the field keeps what was typed, even when empty.
                if (inUser == null) inUser = Accounts.LastUser;
                inUser = Field(new Rect(ix, y, iw, 44 * s), "Username", inUser, "Your Realm username", false, "inUser");
                y += 70 * s;
                inPass = Field(new Rect(ix, y, iw, 44 * s), "Password", inPass, "Password", true, "inPass");
                y += 58 * s;
                // Enter submits only when both fields are filled; a click submits them as they
                // are.
                if (UIKit.GoldButton(new Rect(ix, y, iw, 48 * s), "Sign in") || (go && inUser.Length > 0 && inPass.Length > 0))
                {
                    // If we've never been here, see whether the account exists
                    // online. A hero the cloud has for them is brought along.
                    if (!Accounts.KnownHere(inUser) && RealmNet.Enabled)
                    {
                        loginMsg = "Checking your online account…";
                        // The trimmed name and password are captured for the callback, which runs
                        // later.
                        string u = inUser.Trim(), pwd = inPass;
                        RealmSupport.RemoteSignIn(u, pwd, delegate(string remoteMsg)
                        {
                            // A reply with this prefix is replaced by a general unavailable
                            // message, and nothing else happens.
                            if (remoteMsg != null && remoteMsg.StartsWith("dev:dev:")) { loginMsg = "Sign-in is unavailable right now. Try again in a moment."; return; }
                            // The server's refusal is shown; when it can't be reached, the local
                            // sign-in finds no account here.
                            if (remoteMsg != null && remoteMsg != "Can't reach the Realm server.") { loginMsg = remoteMsg; return; }
                            // Reached when the server accepted (null) or could not be reached; the
                            // third argument is true only when it accepted.
                            loginMsg = Accounts.SignIn(u, pwd, remoteMsg == null);
                            if (loginMsg == null) { inPass = ""; AfterSignIn(); }
                        });
                    }
                    else
                    {
                        // Known accounts, or play with networking off, sign in locally with the
                        // fields untrimmed.
                        loginMsg = Accounts.SignIn(inUser, inPass);
                        if (loginMsg == null) { inPass = ""; AfterSignIn(); }
                    }
                }
                y += 52 * s;
                // Opens step 1 of the reset flow with the current username carried over.
                if (UIKit.Link(new Rect(ix, y - 4 * s, iw, 20 * s), "Forgot password?", TextAnchor.MiddleRight))
                { forgotStep = 1; loginMsg = null; forgotNote = ""; }
                y += 6 * s;
            }
            else
            {
                upUser = Field(new Rect(ix, y, iw, 40 * s), "Username", upUser, "3 to 16 letters, numbers or _", false, "upUser");
                y += 62 * s;
                upEmail = Field(new Rect(ix, y, iw, 40 * s), "Email", upEmail, "you@example.com", false, "upEmail");
                y += 62 * s;
                upPass = Field(new Rect(ix, y, iw/2 - 5 * s, 40 * s), "Password", upPass, "8+ characters", true, "upPass");
                upConfirm = Field(new Rect(ix + iw/2 + 5 * s, y, iw/2 - 5 * s, 40 * s), "Confirm", upConfirm, "Again", true, "upConfirm");
                y += 54 * s;
                upTerms = UIKit.Toggle(new Rect(ix + iw - 56 * s, y, 56 * s, 28 * s), upTerms);
                L.Label(new Rect(ix, y, iw - 150 * s, 28 * s), "I accept the Terms and Conditions", St(12.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body));
                // Read toggles the terms window, whose accept button also ticks upTerms.
                if (UIKit.Link(new Rect(ix + iw - 150 * s, y, 86 * s, 28 * s), "Read", TextAnchor.MiddleRight)) showTerms = !showTerms;
                y += 34 * s;
                upBring = UIKit.Toggle(new Rect(ix + iw - 56 * s, y, 56 * s, 28 * s), upBring);
                L.Label(new Rect(ix, y, iw - 60 * s, 28 * s), "Bring this PC's guest heroes into my account", St(12.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body));
                y += 40 * s;
                if (UIKit.GoldButton(new Rect(ix, y, iw, 48 * s), "Create account") || go)
                {
                    // Create returns null on success or the message to show; on success both
                    // password fields are cleared before moving on.
                    loginMsg = Accounts.Create(upUser, upEmail, upPass, upConfirm, upTerms, upBring);
                    if (loginMsg == null) { upPass = upConfirm = ""; AfterSignIn(); }
                }
                y += 58 * s;
            }

            // The message line pushes the rest down 18 units only when present.
            if (loginMsg != null) { L.Label(new Rect(ix, y - 6 * s, iw, 20 * s), loginMsg, St(12, UIKit.Danger, TextAnchor.MiddleCenter, UIKit.Face.Bold)); y += 18 * s; }
            // Providers, guest, then the footer links.
            UIKit.HLine(ix, y + 9 * s, iw * .30f, UIKit.Line);
            // The two rules cover the outer 30% at each end, leaving the middle 40% for the
            // caption.
            UIKit.HLine(ix + iw * .70f, y + 9 * s, iw * .30f, UIKit.Line);
            L.Label(new Rect(ix, y, iw, 18 * s), loginTab == 0 ? "or continue with" : "or sign up with", St(11.5f, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold));
            y += 30 * s;
            float cw = (iw - 10 * s) / 2;
            // Providers fill a two-column grid, column i % 2 and row i / 2; a click shows the
            // ProviderMessage note rather than signing in.
            for (int i = 0; i < Accounts.Providers.Length; i++)
                if (UIKit.GhostButton(new Rect(ix + (i % 2) * (cw + 10 * s), y + (i / 2) * 44 * s, cw, 36 * s), Accounts.Providers[i]))
                { loginMsg = null; providerMsg = Accounts.ProviderMessage(Accounts.Providers[i]); RealmAudio.Play(Sfx.Click, 1f, .05f); }
            // Rows round up: 3 providers give ceil(1.5) = 2 rows, which is 88 units plus a 6-unit
            // gap.
            y += 44 * s * Mathf.Ceil(Accounts.Providers.Length / 2f) + 6 * s;
            if (UIKit.GhostButton(new Rect(ix, y, iw, 40 * s), "Play as a guest on this PC"))
            {
                // Guest play has no checks and goes straight to AfterSignIn.
                Accounts.PlayAsGuest();
                AfterSignIn();
            }
            y += 50 * s;
            // Settings opens on its first tab, and the panel stays disabled while showSettings is
            // set.
            if (UIKit.Link(new Rect(ix, y, iw/2, 24 * s), "Settings", TextAnchor.MiddleLeft)) { showSettings = true; settingsTab = 0; }
            if (UIKit.Link(new Rect(ix + iw/2, y, iw/2, 24 * s), "Quit", TextAnchor.MiddleRight)) Application.Quit();

            if (providerMsg != null)
            {
                // A note under the card: identity checks need more than a sign-in
                // button, and shipping more than a label, so it says that plainly.
                var pr = new Rect(p.x - 20 * s, p.yMax + 12 * s, p.width + 40 * s, 70 * s);
                // If the note would pass the bottom margin of 10 units, it moves above the panel
                // instead.
                if (pr.yMax > Screen.height - 10 * s) pr.y = p.y - 82 * s;
                UIKit.Panel(pr, 1f, false);
                L.Label(new Rect(pr.x + 18 * s, pr.y + 8 * s, pr.width - 70 * s, pr.height - 16 * s), providerMsg, St(12, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body, true));
                // × dismisses the note; AfterSignIn clears it too.
                if (UIKit.Link(new Rect(pr.xMax - 50 * s, pr.y + 8 * s, 36 * s, 24 * s), "×", TextAnchor.MiddleRight)) providerMsg = null;
            }
            // The terms window is drawn after the panel, with clicks on again, so it sits on top.
            GUI.enabled = true;
            if (showTerms) DrawTerms();
            L.Label(new Rect(0, Screen.height - 40 * s, Screen.width, 20 * s), "REALM MMO  ·  KLD, ABU DHABI  ·  v1.0", St(11, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold));
        }

        private void DrawTerms()
        {
            // Window returns the content rect and sets x when its close control is used; closing
            // leaves upTerms as it was.
            var r = Window(720 * s, 470 * s, "Terms and Conditions", out bool x, "The short version, from the Realm MMO terms");
            if (x) { showTerms = false; return; }
            L.Label(new Rect(r.x + 30 * s, r.y + 100 * s, r.width - 60 * s, r.height - 160 * s),
                "• Play fair: no cheating, bots, exploits or selling accounts.\n• Be respectful in chat, parties and Qowms; harassment gets accounts locked.\n• Your heroes and items have no real-money value; cosmetics bought with tokens are licences, not property.\n• Real-money payments stay paused until UAE approvals are in place.\n• We store your username, email and game progress to run the game; passwords are stored only as salted hashes.\n• Admins and moderators may mute, ban or restore accounts to keep the Realm safe.",
                St(13.5f, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
            // Accepting ticks the terms box on the create form and closes the window.
            if (UIKit.GoldButton(new Rect(r.xMax - 230 * s, r.yMax - 64 * s, 200 * s, 42 * s), "I accept"))
            { upTerms = true; showTerms = false; }
        }

        /// <summary>
        /// Shared ending of every sign-in path: clears both messages, reloads the save slots and
        /// switches the game to the hero list.
        /// </summary>
        void AfterSignIn()
        {
            loginMsg = null;
            providerMsg = null;
            RefreshSaves();
            RealmGame.Instance.ShowHeroes();
            RealmAudio.Play(Sfx.Click, 1f, .05f);
        }

        internal void RefreshSaves()
        {
            // Rebuilt from scratch: legacy saves are migrated before the slots are read, so they
            // are listed; empty slots (null) are left out, and heroSlot -1 clears any selection.
            saves.Clear();
            RealmSave.MigrateLegacy();
            for (int i = 0; i < RealmSave.MaxSlots; i++)
            {
                var d = RealmSave.LoadSlot(i);
                if (d != null) saves[i] = d;
            }
            heroSlot = -1;
        }

        // The map: a true picture of where the lands sit, or a hand-made map
        // of the one you're standing in, which is where the town walls mean
        // anything.
        private void DrawAtlasMap(Hero hero)
        {
            float w = 1200 * s, ht = 720 * s;
            // On the region tab while inside the desert, the world map replaces the hand-made one
            // and draws its own window, with the tabs still added before returning.
            if (mapTab == 1 && Regions.InDesert(hero.transform.position))
            { DrawWorldMap(hero); MapTabs(); return; }
            var r = Window(w, ht, "The Realm", out bool x, "Abu Dhabi, seen through an older story");
            // Closing hides the map, and the tabs are skipped for this pass.
            if (x) { showMap = false; return; }
            MapTabs();
            // The map takes 820 units on the left, and the side panel gets the rest of the window
            // width minus its margins.
            var map = new Rect(r.x + 30 * s, r.y + 100 * s, 820 * s, ht - 130 * s);
            if (mapTab == 0) DrawAtlas(hero, map); else DrawRegionMap(hero, map);
            DrawMapSide(hero, new Rect(map.xMax + 26 * s, map.y, r.xMax - map.xMax - 56 * s, map.height));
        }

        private void MapTabs()
        {
            // Tabs are placed against lastWindow, so each caller draws its window first, as both
            // branches above do.
            var r = lastWindow;
            mapTab = UIKit.Segmented(new Rect(r.xMax - 420 * s, r.y + 20 * s, 340 * s, 32 * s),
                new[] { "Whole Realm", "This region" }, mapTab);
        }
    }
}
