// Accounts on the title screen (the login card, RealmHUD.Login): create, sign in, guest, forgot password,
// and the server sign-in with the server stand-in. Clicks go to the controls' GUI positions at s = 1
// on the stand-in's 1920x1080 screen, worked out from the HUD's layout code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    public class AccountTests : IClassFixture<ServerStandIn>
    {
        readonly ServerStandIn server;
        public AccountTests(ServerStandIn server) { this.server = server; }

        // The card at s = 1: 470 wide at x 1032.2; its inner column starts at 1064.2, 406 wide.
        const float Cx = 1267.2f;
        static readonly Vector2 SignInTab = new Vector2(1167.2f, 290), CreateTab = new Vector2(1367.2f, 290);
        // "Sign in" tab (card top 244).
        internal static readonly Vector2 InUser = new Vector2(Cx, 362), InPass = new Vector2(Cx, 432), SignInButton = new Vector2(Cx, 492),
            Forgot = new Vector2(Cx, 526), Guest = new Vector2(Cx, 626), Settings = new Vector2(1165, 668);
        // "Create account" tab (card top 182).
        static readonly Vector2 UpUser = new Vector2(Cx, 298), UpEmail = new Vector2(Cx, 360), UpPass = new Vector2(1163.2f, 422),
            UpConfirm = new Vector2(1371.2f, 422), ReadTerms = new Vector2(1370, 470), CreateButton = new Vector2(Cx, 554),
            IAccept = new Vector2(1190, 722);
        // Forgot password, step 1 then step 2.
        static readonly Vector2 FUser = new Vector2(Cx, 388), SendCode = new Vector2(Cx, 448),
            FCode = new Vector2(Cx, 420), FPass = new Vector2(1163.2f, 482), FConfirm = new Vector2(1371.2f, 482), SetPassword = new Vector2(Cx, 540);

        internal static object Hud(string field) => Game.Hud<object>(field);

        /// <summary>The login card as a new process has it, past the intro: the HUD keeps the card in static
        /// fields, so they are put back to their start values (Game.ResetStatics).</summary>
        internal static void ToLoginCard()
        {
            Game.ResetStatics(typeof(RealmHUD));
            InputFeed.Press(KeyCode.Space);   // any key ends the intro
            Game.Steps(3);
        }

        internal static void Click(Vector2 at) => Game.Click(at.x, at.y, 2);

        /// <summary>Clicks into a text field and types into it, after clearing what was there.</summary>
        internal static void Type(Vector2 field, string text)
        {
            Click(field);
            InputFeed.Type(new string('\b', 64) + text);
            Game.Steps(1);
        }

        /// <summary>Game.Until, under the name the online tests call it by.</summary>
        internal static bool Until(Func<bool> done, int ms = 15000) => Game.Until(done, ms);

        /// <summary>The reset code the stand-in wrote to its log for the user (it has no mail).</summary>
        string CodeFor(string user)
        {
            var codes = Regex.Matches(server.Log, @"reset code for " + user.ToLowerInvariant() + @": (\d+)");
            return codes.Count == 0 ? null : codes[codes.Count - 1].Groups[1].Value;
        }

        static void Online(string url)
        {
            PlayerPrefs.SetString("realm.net.url", url);
            RealmNet.Enabled = true;
        }

        [Fact]
        public void CreateAnAccountOnTheLoginCard()
        {
            Game.Start();
            RealmNet.Enabled = false;
            ToLoginCard();
            Click(Settings);   // the sheet's "Screen shake" lies over the card's "Quit", which takes no click
            Game.Click(Sheet.Switch, Sheet.RowY(6));
            Assert.False(RealmSettings.ScreenShake);
            Assert.False(FrameLoop.QuitRequested);
            Game.Click(Sheet.Done, Sheet.Buttons);
            Click(CreateTab);
            Type(UpUser, "Zahra_7");
            Type(UpEmail, "zahra@example.com");
            Type(UpPass, "sandstorm1");
            Type(UpConfirm, "sandstorm2");
            Click(CreateButton);
            Assert.Equal("The passwords don't match.", Hud("loginMsg"));
            Type(UpConfirm, "sandstorm1");
            Click(CreateButton);
            Assert.Equal("Accept the Terms and Conditions to create an account.", Hud("loginMsg"));
            Click(ReadTerms);
            Click(IAccept);   // the window's button, over the card's guest button
            Assert.True(Game.Hud<bool>("upTerms"));
            Click(CreateButton);
            Assert.Equal(RealmGame.State.ChooseClass, RealmGame.Current);
            Assert.True(Accounts.SignedIn && !Accounts.IsGuest);
            Assert.Equal("Zahra_7", Accounts.Current);
            Assert.Equal("zahra@example.com", Accounts.EmailOf("zahra_7"));

            RealmGame.Instance.LeaveGame(true);
            Game.Steps(1);
            Type(UpPass, "sandstorm1");   // the card keeps its tab and the other fields: the same name again
            Type(UpConfirm, "sandstorm1");
            Click(CreateButton);
            Assert.Equal("That username is already taken on this computer.", Hud("loginMsg"));
            Assert.Equal(RealmGame.State.Title, RealmGame.Current);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void SignInAndTheLastUserIsOffered()
        {
            Game.Start();
            RealmNet.Enabled = false;
            Assert.Null(Accounts.Create("Omar_K", "omar@example.com", "falconry9", "falconry9", true, false));
            Accounts.SignOut();
            ToLoginCard();   // as the next start has it
            Game.Steps(1);
            Assert.Equal("Omar_K", Hud("inUser"));
            Type(InPass, "falconry8");
            Click(SignInButton);
            Assert.Equal("Wrong password.", Hud("loginMsg"));
            Assert.False(Accounts.SignedIn);
            Type(InPass, "falconry9\n");   // Enter submits
            Assert.Equal(RealmGame.State.ChooseClass, RealmGame.Current);
            Assert.Equal("Omar_K", Accounts.Current);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void PlayAsAGuest()
        {
            Game.Start();
            ToLoginCard();
            Click(Guest);
            Assert.Equal(RealmGame.State.ChooseClass, RealmGame.Current);
            Assert.True(Accounts.SignedIn && Accounts.IsGuest);
            Assert.Equal(Path.Combine(Application.persistentDataPath, "saves"), RealmSave.Folder);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void ForgotPasswordSetsANewOneAndSignsIn()
        {
            Game.Start();
            Online(server.Start());
            Assert.Null(Accounts.Create("Mariam_R", "mariam@example.com", "oldpass12", "oldpass12", true, false));
            Assert.True(Until(() => RealmOnline.Token != null), RealmOnline.Status);
            Accounts.SignOut();
            ToLoginCard();
            Click(Forgot);
            Type(FUser, "Mariam_R");
            Click(SendCode);
            Assert.True(Until(() => (int)Hud("forgotStep") == 2), Hud("forgotStep") + " " + Hud("loginMsg") + " " + Hud("inUser") + " " + Hud("forgotBusy"));
            string code = CodeFor("Mariam_R");
            Assert.NotNull(code);
            Type(FCode, code);
            Type(FPass, "newpass34");
            Type(FConfirm, "newpass34");
            Click(SetPassword);
            Assert.True(Until(() => RealmGame.Current == RealmGame.State.ChooseClass), (string)Hud("loginMsg"));
            Assert.Equal("Mariam_R", Accounts.Current);
            Assert.True(Until(() => RealmOnline.Token != null), RealmOnline.Status);
            RealmGame.Instance.LeaveGame(true);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void SignInToTheServerAsWell()
        {
            Game.Start();
            string url = server.Start();
            // The account was made on another computer, with a hero: the server has both, this one neither.
            using (var http = new HttpClient())
            {
                string Post(string path, string json) => http.PostAsync(url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
                string token = (string)MiniJson.Get(MiniJson.Parse(Post("/api/r3d/auth", "{\"user\":\"Hamdan_S\",\"pass\":\"dunebash5\"}")), "token");
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                string hero = JsonUtility.ToJson(new SaveData { heroClass = HeroClass.DuneHunter, heroName = "Hamdan", gold = 9 });
                Post("/api/r3d/char/put", MiniJson.Write(new Dictionary<string, object> { { "cls", "slot0" }, { "base", 0 }, { "save", hero } }));
            }
            Online(url);
            ToLoginCard();
            Type(InUser, "Hamdan_S");
            Type(InPass, "wrongpass99");   // the server refuses, and nothing is kept here
            Click(SignInButton);
            Assert.True(Until(() => (string)Hud("loginMsg") == "Wrong password for that account."), (string)Hud("loginMsg"));
            Assert.Equal(RealmGame.State.Title, RealmGame.Current);
            Assert.False(Accounts.KnownHere("Hamdan_S"));   // no account file
            Type(InPass, "dunebash5");
            Click(SignInButton);
            Assert.True(Until(() => RealmGame.Current == RealmGame.State.ChooseClass), (string)Hud("loginMsg"));
            Assert.True(Accounts.KnownHere("Hamdan_S"));
            Assert.True(Until(() => RealmOnline.Token != null), RealmOnline.Status);
            Assert.Equal("hamdan_s", RealmOnline.Me);
            Assert.True(Until(() => !CloudSaves.Syncing && RealmSave.Exists(0)), CloudSaves.Note);   // the hero is brought along
            Assert.Equal("Hamdan", RealmSave.LoadSlot(0).heroName);
            RealmGame.Instance.LeaveGame(true);
            Assert.Null(RealmOnline.Token);
            Assert.Empty(Game.Errors);
        }
    }
}
