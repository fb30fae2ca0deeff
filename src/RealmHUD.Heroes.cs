/*
 * Draws the hero-select screen and the in-game HUD for this MonoBehaviour, plus a timed
 * full-screen fade and a prayer popup. DrawHeroes shows the save slots on the left and, on the
 * right, either the chosen hero's details, a restyle editor, or a new-hero form, and PickSlot
 * resets the per-selection state whenever the slot changes. DrawPlaying calls the HUD and window
 * draws in a fixed order each GUI event, so later calls paint over earlier ones, and it ends with
 * DrawFade, the puzzle and the prayer popup near the top. FadeIn/FadeOut and ShowPrayer are
 * static, so any code can start them; they store times and values in static fields that DrawFade
 * and DrawPrayerPopup read back on later GUI passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using static Realm.UIKit;

namespace Realm
{
    public partial class RealmHUD : MonoBehaviour
    {
        /// <summary>
        /// Runs once per GUI event while the hero screen is up; it reads and writes heroSlot,
        /// restyling, confirmDelete, newName and heroNote, and uses HeroLooks.Preview as the look
        /// being edited.
        /// </summary>
        private void DrawHeroes()
        {
            Vignette(0.12f);
            UIKit.Fill(new Rect(0f, 0f, Screen.width, 96f * s), new Color(0f, 0f, 0f, 0.45f));
            if (UIKit.Link(new Rect(M, 30f * s, 120f * s, 36f * s), "‹  Log out", TextAnchor.MiddleLeft))
            {
                RealmGame.Instance.LeaveGame(true);
            }
            L.Label(new Rect(Screen.width - M - 360f * s, 30f * s, 360f * s, 36f * s), "Signed in as <b>" + Accounts.Display + "</b>", St(13f, UIKit.Text2, TextAnchor.MiddleRight, UIKit.Face.Body, false));
            UIKit.Shadowed(new Rect(0f, 22f * s, Screen.width, 40f * s), UIKit.Caps("Your heroes", true), St(26f, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold, false), true);
            L.Label(new Rect(0f, 60f * s, Screen.width, 20f * s), string.Format("Up to {0} heroes, any school. Choose one to enter the Realm, or make a new one.", RealmSave.MaxSlots), St(13f, UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Body, false));

            // A negative heroSlot means no slot is chosen yet, so the first saved slot is picked,
            // or slot 0 if none is saved; with saves in slots 2 and 4 this picks 2. PickSlot then
            // loads that hero's school and look.
            if (heroSlot < 0)
            {
                heroSlot = 0;
                for (int slot = 0; slot < RealmSave.MaxSlots; slot++)
                {
                    if (saves.ContainsKey(slot))
                    {
                        heroSlot = slot;
                        break;
                    }
                }
                PickSlot(heroSlot);
            }

            float listX = M;
            float listY = 120f * s;
            float rowH = 78f * s;
            float listW = 400f * s;
            for (int slot = 0; slot < RealmSave.MaxSlots; slot++)
            {
                // Rows are stacked with a 10·s gap; at s = 1, slot 2 starts at 120 + 2 × (78 + 10)
                // = 296.
                Rect row = Block(new Rect(listX, listY + slot * (rowH + 10f * s), listW, rowH));
                bool selected = heroSlot == slot;
                bool hover = row.Contains(Event.current.mousePosition);
                UIKit.Shadow(row, 10f, 0.4f);
                UIKit.Card(row, selected, hover);
                if (selected)
                {
                    UIKit.Fill(new Rect(row.x, row.y + 12f * s, 3f * s, row.height - 24f * s), Gold);
                }
                Rect badge = new Rect(row.x + 16f * s, row.y + 13f * s, 52f * s, 52f * s);
                UIKit.Circle(badge, UIKit.Bg0);
                UIKit.Ring(badge, selected ? Gold : UIKit.Line2);
                SaveData slotSave;
                // A filled slot shows its school icon, the hero name (or the school name when the
                // name is empty), combat level and gold; an empty slot shows a "+" badge.
                if (saves.TryGetValue(slot, out slotSave))
                {
                    ClassDef cls = ClassDef.Get(slotSave.heroClass);
                    UIKit.DrawIcon(new Rect(badge.x + 12f * s, badge.y + 12f * s, 28f * s, 28f * s), RealmIcons.School(cls.id), selected ? GoldHi : UIKit.Text2);
                    L.Label(new Rect(row.x + 82f * s, row.y + 12f * s, 220f * s, 26f * s), string.IsNullOrEmpty(slotSave.heroName) ? cls.name : slotSave.heroName, St(17f, selected ? GoldHi : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false));
                    L.Label(new Rect(row.x + 82f * s, row.y + 40f * s, 300f * s, 20f * s), string.Format("{0}  ·  Combat {1}  ·  {2:N0} gold", cls.name, Combat.CombatLevelOf(slotSave), slotSave.gold), St(12f, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
                }
                else
                {
                    L.Label(badge, "+", St(26f, selected ? GoldHi : UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold, false));
                    L.Label(new Rect(row.x + 82f * s, row.y, 260f * s, row.height), "New hero", St(16f, selected ? GoldHi : UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                }
                // An invisible button covers the whole row. Clicking the row that is already
                // selected does nothing, so PickSlot does not wipe a pending delete confirmation,
                // an open restyle or the typed name.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none) && !selected)
                {
                    PickSlot(slot);
                    RealmAudio.Play(Sfx.Click, 1f, 0.05f);
                }
            }

            Rect panel = Block(new Rect(Screen.width - M - 480f * s, 120f * s, 480f * s, Screen.height - 120f * s - M));
            UIKit.Panel(panel, 1f, false);
            float x = panel.x + 30f * s;
            float w = panel.width - 60f * s;
            float y = panel.y + 24f * s;

            // Local helpers that capture x, y and w from this method: each draws a caption and a
            // segmented picker at the current y. Pick uses the full width and moves y down by
            // 52·s.
            int Pick(string label, string[] opts, int cur)
            {
                L.Label(new Rect(x, y, w, 18f * s), UIKit.Caps(label, false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                int picked = UIKit.Segmented(new Rect(x, y + 18f * s, w, 28f * s), opts, cur);
                y += 52f * s;
                return picked;
            }

            // Two half-width pickers share one row: only the right-hand call moves y down, so the
            // left call must come first. At w = 420, s = 1, each half is (420 − 12) / 2 = 204
            // wide.
            int Half(string label, string[] opts, int cur, bool right)
            {
                float halfW = (w - 12f * s) / 2f;
                float left = right ? x + halfW + 12f * s : x;
                L.Label(new Rect(left, y, halfW, 18f * s), UIKit.Caps(label, false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                int picked = UIKit.Segmented(new Rect(left, y + 18f * s, halfW, 28f * s), opts, cur);
                if (right)
                {
                    y += 52f * s;
                }
                return picked;
            }

            // While a cloud sync runs, the panel shows only the sync note and the method returns
            // before any hero details, buttons or pickers are drawn.
            if (CloudSaves.Syncing)
            {
                L.Label(new Rect(x, panel.center.y - 30f * s, w, 60f * s), CloudSaves.Note, St(13f, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.Bold, true));
                return;
            }
            if (CloudSaves.Note.Length > 0)
            {
                L.Label(new Rect(x, panel.y + 6f * s, w, 18f * s), CloudSaves.Note, St(11.5f, UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Body, false));
            }

            SaveData save;
            // An existing hero gets a details view. Outside restyling that view ends in a return;
            // in restyle mode it only draws a header and then falls through to the look pickers.
            if (saves.TryGetValue(heroSlot, out save))
            {
                ClassDef cls = ClassDef.Get(save.heroClass);
                string shownName = string.IsNullOrEmpty(save.heroName) ? cls.name : save.heroName;
                L.Label(new Rect(x, y, w, 20f * s), UIKit.Caps(cls.name, false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                UIKit.Shadowed(new Rect(x, y + 18f * s, w, 44f * s), shownName, St(30f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false), true);
                y += 72f * s;
                L.Label(new Rect(x, y, w, 46f * s), cls.blurb, St(13f, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                y += 60f * s;
                // A null savedAt shows as an empty value rather than failing.
                var facts = new (string, string)[]
                {
                    ("Combat level", Combat.CombatLevelOf(save).ToString()),
                    ("Gold", save.gold.ToString("N0")),
                    ("Last played", save.savedAt ?? "")
                };
                foreach (var (label, value) in facts)
                {
                    L.Label(new Rect(x, y, w, 24f * s), label, St(13f, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
                    L.Label(new Rect(x, y, w, 24f * s), value, St(13f, UIKit.Text, TextAnchor.MiddleRight, UIKit.Face.Bold, false));
                    UIKit.HLine(x, y + 26f * s, w, UIKit.Line);
                    y += 32f * s;
                }
                // The buttons are anchored to the panel bottom: Enter sits at buttonY, Delete 50·s
                // above it, and Change look and New hero share a row 100·s above it.
                float buttonY = panel.yMax - 30f * s - 50f * s;
                if (!restyling)
                {
                    if (UIKit.GoldButton(new Rect(x, buttonY, w, 50f * s), "Enter the Realm", true))
                    {
                        RealmGame.Instance.StartGame(cls, save, heroSlot, null, null);
                    }
                    float halfW = (w - 10f * s) / 2f;
                    if (UIKit.GhostButton(new Rect(x, buttonY - 100f * s, halfW, 40f * s), "Change look", true, null))
                    {
                        // Restyling edits a copy of the saved look, so the save is untouched until
                        // Save look is pressed; a hero saved without looks starts from default
                        // Looks.
                        restyling = true;
                        HeroLooks.Preview = save.looks?.Copy() ?? new Looks();
                        HeroLooks.PreviewVersion++;
                    }
                    if (UIKit.GhostButton(new Rect(x + halfW + 10f * s, buttonY - 100f * s, halfW, 40f * s), "New hero", true, null))
                    {
                        // Finds the lowest empty slot; the loop condition stops as soon as one is
                        // found.
                        int free = -1;
                        for (int slot = 0; slot < RealmSave.MaxSlots && free < 0; slot++)
                        {
                            if (!saves.ContainsKey(slot))
                            {
                                free = slot;
                            }
                        }
                        if (free >= 0)
                        {
                            PickSlot(free);
                            RealmAudio.Play(Sfx.Click, 1f, 0.05f);
                        }
                        else
                        {
                            RealmGame.Toast(string.Format("All {0} hero slots are taken: delete one to make a new hero.", RealmSave.MaxSlots));
                        }
                    }
                    // Delete takes two clicks. The first click records this slot in confirmDelete
                    // and changes the label. The second deletes the stored save and the dictionary
                    // entry, then PickSlot on the now-empty slot shows the new-hero form. Choosing
                    // another slot calls PickSlot, which clears the confirmation.
                    bool confirming = confirmDelete == heroSlot;
                    if (UIKit.GhostButton(new Rect(x, buttonY - 50f * s, w, 40f * s), confirming ? "Click again to delete " + shownName : "Delete hero", true, null))
                    {
                        if (confirming)
                        {
                            RealmSave.Delete(heroSlot);
                            saves.Remove(heroSlot);
                            confirmDelete = -1;
                            PickSlot(heroSlot);
                            RealmGame.Toast("Hero deleted. Staff can restore it if you change your mind.");
                            return;
                        }
                        confirmDelete = heroSlot;
                    }
                    // Outside restyling, an existing hero never reaches the look pickers or the
                    // create button.
                    return;
                }
                // Restyle mode restarts layout at the panel top and paints a nearly opaque fill
                // over the details already drawn this pass, so the editor appears on a clean
                // panel.
                y = panel.y + 24f * s;
                UIKit.Fill(new Rect(panel.x + 2f * s, panel.y + 2f * s, panel.width - 4f * s, panel.height - 4f * s), UIKit.A(UIKit.Bg0, 0.96f));
                L.Label(new Rect(x, y, w, 20f * s), UIKit.Caps("Change look  ·  " + shownName, false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                y += 30f * s;
            }

            // The new-hero form is only shown for an empty slot; restyle mode skips it.
            if (!restyling)
            {
                L.Label(new Rect(x, y, w, 20f * s), UIKit.Caps("New hero", false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                y += 24f * s;
                GUI.SetNextControlName("heroname");
                GUIStyle nameStyle = new GUIStyle(St(16f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
                nameStyle.normal.background = null;
                // The text field caps input at 16 characters; a null newName is treated as empty.
                newName = GUI.TextField(new Rect(x, y, w, 38f * s), newName ?? "", 16, nameStyle);
                UIKit.Outline(new Rect(x, y, w, 38f * s), UIKit.A(Gold, 0.5f));
                // SearchTyping is true only while the name field has keyboard focus; the grey
                // placeholder is drawn only when the field is both empty and unfocused.
                SearchTyping = GUI.GetNameOfFocusedControl() == "heroname";
                if (newName.Length == 0 && !SearchTyping)
                {
                    L.Label(new Rect(x + 10f * s, y, w, 38f * s), "Your hero's name", St(15f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
                }
                y += 50f * s;
                L.Label(new Rect(x, y, w, 18f * s), UIKit.Caps("School", false), St(11f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                y += 22f * s;
                float cardW = (w - 10f * s) / 2f;
                for (int idx = 0; idx < ClassDef.All.Length; idx++)
                {
                    ClassDef cls = ClassDef.All[idx];
                    // Schools fill a two-column grid: idx % 2 picks the column and idx / 2 the
                    // row, 60·s apart, so idx 3 lands in column 1, row 1. Afterwards y moves down
                    // a fixed 128·s, whatever the number of schools.
                    Rect card = new Rect(x + idx % 2 * (cardW + 10f * s), y + idx / 2 * 60 * s, cardW, 52f * s);
                    bool chosen = MenuStage.Selected == cls.id;
                    UIKit.Card(card, chosen, card.Contains(Event.current.mousePosition));
                    UIKit.DrawIcon(new Rect(card.x + 10f * s, card.y + 14f * s, 24f * s, 24f * s), RealmIcons.School(cls.id), chosen ? GoldHi : UIKit.Text2);
                    L.Label(new Rect(card.x + 42f * s, card.y + 6f * s, cardW - 48f * s, 22f * s), cls.name, St(14f, chosen ? GoldHi : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                    // The subtitle is the trimmed text after the first '·' in the matching Roles
                    // entry.
                    L.Label(new Rect(card.x + 42f * s, card.y + 27f * s, cardW - 48f * s, 18f * s), Roles[idx].Split('·', StringSplitOptions.None)[1].Trim(), St(10.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
                    if (GUI.Button(card, GUIContent.none, GUIStyle.none))
                    {
                        MenuStage.Selected = cls.id;
                        RealmAudio.Play(Sfx.Click, 1f, 0.05f);
                    }
                }
                y += 128f * s;
            }

            // The pickers edit HeroLooks.Preview in place. Hair style, beard, hair and cloth are
            // copied through unchanged, so only headwear, build and height can differ.
            // PreviewVersion is bumped only when one of them actually changed.
            Looks looks = HeroLooks.Preview;
            int hairStyle = looks.hairStyle;
            int beard = looks.beard;
            int hair = looks.hair;
            int cloth = looks.cloth;
            int headwear = Pick("Headwear", Looks.Headwear, looks.headwear);
            int build = Half("Build", Looks.Builds, looks.build, false);
            int height = Half("Height", Looks.Heights, looks.height, true);
            if (hairStyle != looks.hairStyle || beard != looks.beard || hair != looks.hair || headwear != looks.headwear || cloth != looks.cloth || build != looks.build || height != looks.height)
            {
                looks.hairStyle = hairStyle;
                looks.beard = beard;
                looks.hair = hair;
                looks.headwear = headwear;
                looks.cloth = cloth;
                looks.build = build;
                looks.height = height;
                HeroLooks.PreviewVersion++;
            }

            SaveData restyleSave;
            // Restyle footer. Cancel calls PickSlot, which turns off restyling and reloads the
            // saved look into the preview. Save look copies the edited look into the save and
            // writes it as indented JSON to that slot's file.
            if (restyling && saves.TryGetValue(heroSlot, out restyleSave))
            {
                float halfW = (w - 10f * s) / 2f;
                if (UIKit.GhostButton(new Rect(x, panel.yMax - 80f * s, halfW, 50f * s), "Cancel", true, null))
                {
                    restyling = false;
                    PickSlot(heroSlot);
                }
                if (UIKit.GoldButton(new Rect(x + halfW + 10f * s, panel.yMax - 80f * s, halfW, 50f * s), "Save look", true))
                {
                    restyleSave.looks = looks.Copy();
                    try
                    {
                        File.WriteAllText(RealmSave.PathFor(heroSlot), JsonUtility.ToJson(restyleSave, true));
                    }
                    catch (Exception)
                    {
                    }
                    restyling = false;
                    RealmAudio.Play(Sfx.Click, 1f, 0.05f);
                    RealmGame.Toast("Look saved.");
                }
                // Returning here keeps the create button and the name error hidden while
                // restyling.
                return;
            }

            // heroNote stays on screen across frames until a valid create or PickSlot clears it.
            if (heroNote != null)
            {
                L.Label(new Rect(x, panel.yMax - 110f * s, w, 22f * s), heroNote, St(12.5f, UIKit.Danger, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
            }
            ClassDef selectedClass = ClassDef.Get(MenuStage.Selected);
            // The name is trimmed before it is checked. The pattern allows only letters, spaces,
            // apostrophes and hyphens, 2 to 16 characters long: "Ana-Lu" passes, while "R2" and a
            // one-letter name fail.
            string typedName = (newName ?? "").Trim();
            if (UIKit.GoldButton(new Rect(x, panel.yMax - 80f * s, w, 50f * s), "Create " + (typedName.Length > 0 ? typedName : "your hero") + "  ·  " + selectedClass.name, true))
            {
                if (typedName.Length < 2 || !Regex.IsMatch(typedName, "^[\\p{L} '\\-]{2,16}$"))
                {
                    heroNote = "A name of 2 to 16 letters, please.";
                    return;
                }
                heroNote = null;
                SearchTyping = false;
                // A null save tells StartGame to make a new hero in this slot, using the typed
                // name and the previewed look.
                RealmGame.Instance.StartGame(selectedClass, null, heroSlot, typedName, looks);
            }
        }

        /// <summary>
        /// Resets everything tied to the current selection: slot, delete confirmation, error note
        /// and restyle mode. A saved slot loads its school and a copy of its look. An empty slot
        /// clears the typed name and starts from a default look, but keeps whatever school was last
        /// chosen. The PreviewVersion bump lets preview code notice the new look.
        /// </summary>
        private void PickSlot(int slot)
        {
            heroSlot = slot;
            confirmDelete = -1;
            heroNote = null;
            restyling = false;
            SaveData save;
            if (saves.TryGetValue(slot, out save))
            {
                MenuStage.Selected = save.heroClass;
                HeroLooks.Preview = save.looks?.Copy() ?? new Looks();
            }
            else
            {
                newName = "";
                HeroLooks.Preview = new Looks();
            }
            HeroLooks.PreviewVersion++;
        }

        /// <summary>
        /// Returns without drawing anything until Hero.Instance exists.
        /// </summary>
        private void DrawPlaying()
        {
            Hero hero = Hero.Instance;
            if (hero == null)
            {
                return;
            }
            // windowOpen is reset on each Layout event, and its value from the previous cycle is
            // kept in windowWas. The HUD therefore hides for a whole event cycle whenever
            // windowOpen was set during the last one, rather than flickering within a frame.
            if (Event.current.type == EventType.Layout)
            {
                windowWas = windowOpen;
                windowOpen = false;
            }
            bool hudVisible = !windowWas;
            Camera cam = Camera.main;
            // World-anchored labels need a camera, so they are skipped when Camera.main is null.
            // Window draws further down still run and may receive a null cam.
            if (cam != null && hudVisible)
            {
                DrawLootLabels(hero, cam);
                DrawNameplates(hero, cam);
                DrawWaypoint(hero, cam);
                DrawTownTags(hero, cam);
                if (RealmSettings.DamageNumbers)
                {
                    DrawFloatingText(cam);
                }
            }
            if (hudVisible)
            {
                DrawPlayerPlate(hero);
                DrawSeasonChips(hero);
                DrawBuffs(hero);
                DrawTargetBar(hero);
                if (RealmSettings.ShowMinimap)
                {
                    DrawRadar(hero);
                }
            }
            DrawMenuButtons();
            if (hudVisible)
            {
                if (RealmSettings.ShowQuestTracker)
                {
                    DrawObjectives(hero);
                }
                DrawDock(hero);
            }
            DrawFeed();
            DrawNotifications();
            DrawOnline(hero, cam);
            EndWindow();
            DrawBanner();
            DrawPortalAndSaved(hero);
            if (showInventory || showInventoryShot)
            {
                DrawInventory(hero);
                EndWindow();
            }
            if (hudVisible)
            {
                DrawGatherBar(hero);
                DrawWorldBossTracker(hero);
            }
            DrawInteractPrompt(hero);
            if (!PathPuzzle.Open_) DrawTown(hero);   // the puzzle, drawn last, takes the clicks over the window it came from
            EndWindow();
            if (showSkills)
            {
                DrawSkills(hero);
                EndWindow();
            }
            if (showSpellbook)
            {
                DrawSpellbook(hero);
                EndWindow();
            }
            if (showRoyal)
            {
                DrawRoyal(hero);
                EndWindow();
            }
            if (previewItem != null)
            {
                DrawPreview(hero);
                EndWindow();
            }
            DrawTour();
            // Chat stays visible while the player is typing, even when the rest of the HUD is
            // hidden.
            if (hudVisible || ChatTyping)
            {
                DrawChat(hero);
            }
            if (showMap)
            {
                DrawAtlasMap(hero);
                EndWindow();
            }
            if (showHelp)
            {
                DrawHelp();
                EndWindow();
            }
            if (showGuide)
            {
                DrawGuide(hero);
                EndWindow();
            }
            // The fade is painted after the map, help and guide windows but before the riddle,
            // stats, mount, perf, puzzle and prayer draws, so those stay visible on top of the
            // fade.
            DrawFade();
            if (showRiddle)
            {
                DrawRiddle(hero);
                EndWindow();
            }
            if (showStats)
            {
                DrawStats(hero);
                EndWindow();
            }
            if (showMounts)
            {
                DrawMountPicker(hero);
                EndWindow();
            }
            MeasureFrame();
            DrawPerf();
            PathPuzzle.Draw(s);
            EndWindow();
            DrawPrayerPopup();
        }

        /// <summary>
        /// Each fade starts from the current alpha, so starting a fade during another one continues
        /// smoothly instead of jumping. Unscaled time keeps fades running while timeScale is 0.
        /// </summary>
        public static void FadeOut(float t)
        {
            fadeFrom = FadeNow;
            fadeTo = 1f;
            fadeStart = Time.unscaledTime;
            fadeLen = t;
        }

        public static void FadeIn(float t)
        {
            fadeFrom = FadeNow;
            fadeTo = 0f;
            fadeStart = Time.unscaledTime;
            fadeLen = t;
        }

        private static float FadeNow
        {
            get
            {
                // Linear blend from fadeFrom to fadeTo over fadeLen seconds, clamped at the end:
                // going from 0 to 1 over 2 s, 0.5 s in gives 0.25. The 0.01 floor avoids dividing
                // by zero when the length is 0, so such a fade finishes almost at once.
                return Mathf.Lerp(fadeFrom, fadeTo, Mathf.Clamp01((Time.unscaledTime - fadeStart) / Mathf.Max(0.01f, fadeLen)));
            }
        }

        private void DrawFade()
        {
            float alpha = FadeNow;
            // A nearly transparent fade is not drawn at all.
            if (alpha > 0.01f)
            {
                UIKit.Fill(new Rect(0f, 0f, Screen.width, Screen.height), new Color(0.02f, 0.015f, 0.01f, alpha));
            }
        }

        /// <summary>
        /// Stores the popup text with a 30 s timeout on scaled Time.time, unlike the fade. It then
        /// renders the main camera at a quarter of screen size and shrinks that twice with bilinear
        /// filtering before stretching it back up, which blurs the image. At 1920×1080 the sizes
        /// are 480×270, 120×67, 60×33, then 240×135. Without a main camera the text is still set
        /// but no backdrop is made.
        /// </summary>
        public static void ShowPrayer(string title, string arabic, string sub)
        {
            prayerTitle = title;
            prayerArabic = arabic;
            prayerSub = sub;
            prayerUntil = Time.time + 30f;
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }
            int width = Mathf.Max(64, Screen.width / 4);
            int height = Mathf.Max(36, Screen.height / 4);
            RenderTexture shot = RenderTexture.GetTemporary(width, height, 24);
            RenderTexture oldTarget = cam.targetTexture;
            cam.targetTexture = shot;
            cam.Render();
            // The camera's previous target is restored right after the one-off render, so normal
            // rendering continues as before.
            cam.targetTexture = oldTarget;
            RenderTexture quarter = RenderTexture.GetTemporary(width / 4, height / 4, 0);
            quarter.filterMode = FilterMode.Bilinear;
            RenderTexture eighth = RenderTexture.GetTemporary(width / 8, height / 8, 0);
            eighth.filterMode = FilterMode.Bilinear;
            Graphics.Blit(shot, quarter);
            Graphics.Blit(quarter, eighth);
            // The blur target is made once, at the size from the first call, and reused by later
            // calls even if the screen size changes; the temporary textures are released every
            // time.
            if (prayerBlur == null)
            {
                RenderTexture blur = new RenderTexture(width / 2, height / 2, 0);
                blur.filterMode = FilterMode.Bilinear;
                prayerBlur = blur;
            }
            Graphics.Blit(eighth, prayerBlur);
            RenderTexture.ReleaseTemporary(shot);
            RenderTexture.ReleaseTemporary(quarter);
            RenderTexture.ReleaseTemporary(eighth);
        }

        public static bool PrayerOpen
        {
            get
            {
                // The popup counts as open only while a title is set and its 30 s window has not
                // passed.
                return prayerTitle != null && Time.time < prayerUntil;
            }
        }

        private void DrawPrayerPopup()
        {
            // Once the popup expires, the title is cleared so PrayerOpen stays false.
            if (!PrayerOpen)
            {
                prayerTitle = null;
                return;
            }
            Rect screen = new Rect(0f, 0f, Screen.width, Screen.height);
            if (prayerBlur != null)
            {
                GUI.DrawTexture(screen, prayerBlur, ScaleMode.StretchToFill);
            }
            UIKit.Fill(screen, new Color(0.02f, 0.015f, 0.03f, 0.55f));
            float boxW = 520f * s;
            float boxH = 250f * s;
            Rect box = Block(new Rect(Screen.width / 2f - boxW / 2f, Screen.height / 2f - boxH / 2f, boxW, boxH));
            UIKit.GlowRect(box, UIKit.A(new Color(0.55f, 0.9f, 0.75f), 0.18f), 30f);
            UIKit.Panel(box, 1f, true);
            Rect moon = new Rect(box.center.x - 20f * s, box.y + 26f * s, 40f * s, 40f * s);
            UIKit.GlowRect(moon, UIKit.A(new Color(0.7f, 0.95f, 0.85f), 0.25f), 10f);
            // The crescent is a light disc partly covered by a second, offset disc drawn in the
            // panel colour.
            UIKit.Circle(moon, new Color(0.78f, 0.96f, 0.88f));
            UIKit.Circle(new Rect(moon.x + 11f * s, moon.y - 4f * s, 38f * s, 38f * s), UIKit.Bg1);
            UIKit.Shadowed(new Rect(box.x, box.y + 76f * s, boxW, 40f * s), UIKit.Caps(prayerTitle, true), St(26f, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold, false), true);
            GUIStyle arabicStyle = new GUIStyle(St(22f, new Color(0.7f, 0.95f, 0.85f), TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
            arabicStyle.font = UIKit.ArabicFont ?? GUI.skin.font;
            // The Arabic string is shaped and then put into visual order before IMGUI draws it,
            // using the Arabic font when one is loaded and the skin font otherwise; null text
            // draws as empty.
            GUI.Label(new Rect(box.x, box.y + 116f * s, boxW, 34f * s), ArabicText.Visual(ArabicText.Shape(prayerArabic ?? "")), arabicStyle);
            L.Label(new Rect(box.x, box.y + 152f * s, boxW, 22f * s), prayerSub, St(14f, UIKit.Text2, TextAnchor.MiddleCenter, UIKit.Face.Body, false));
            if (UIKit.GoldButton(new Rect(box.center.x - 90f * s, box.yMax - 58f * s, 180f * s, 40f * s), "Continue", true))
            {
                prayerTitle = null;
            }
            // Mouse-down events outside the box are marked as used, so code that handles the event
            // after this point sees it already consumed.
            if (Event.current.type == EventType.MouseDown && !box.Contains(Event.current.mousePosition))
            {
                Event.current.Use();
            }
        }

        public static float PlateBottom { get; private set; }
    }
}
