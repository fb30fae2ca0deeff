using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Accounts kept on this computer: a folder per user under the game's data folder, holding the
    /// account file (the password only as a PBKDF2 hash with the user's own salt) and that
    /// account's saves. A guest plays from this PC's own save folder. With online play on, signing
    /// in or creating an account also signs in to the Realm server, which online play runs on.
    /// </summary>
    public static class Accounts
    {
        [Serializable] class Record { public string user, email, salt, hash; }

        const int Iterations = 20000;

        /// <summary>The smoke test points this at a folder of its own; null is the game's data folder.</summary>
        public static string RootOverride;
        static string Root => RootOverride ?? Path.Combine(Application.persistentDataPath, "accounts");
        static string Home(string user) => Path.Combine(Root, user.Trim().ToLowerInvariant());
        static string FileOf(string user) => Path.Combine(Home(user), "account.json");
        static string LastFile => Path.Combine(Root, "last-user.txt");
        static string GuestSaves => Path.Combine(Application.persistentDataPath, "saves");

        public static bool SignedIn { get; private set; }
        public static bool IsGuest { get; private set; }
        /// <summary>The signed-in account's name as it was created; null for a guest.</summary>
        public static string Current { get; private set; }
        public static string Display => !SignedIn ? null : IsGuest ? "Guest" : Current;

        /// <summary>The last account signed in here, or "" when there is none.</summary>
        public static string LastUser
        {
            get { try { return File.Exists(LastFile) ? File.ReadAllText(LastFile).Trim() : ""; } catch { return ""; } }
        }

        public static readonly string[] Providers = { "Phone", "Passkey" };

        public static string ProviderMessage(string provider)
        {
            return "Signing in with " + provider + " needs an identity check that this version of Realm does not have yet. " +
                   "Create a Realm account instead, or play as a guest.";
        }

        static Record Read(string user)
        {
            if (string.IsNullOrWhiteSpace(user)) return null;
            try { return File.Exists(FileOf(user)) ? JsonUtility.FromJson<Record>(File.ReadAllText(FileOf(user))) : null; }
            catch { return null; }
        }

        public static bool KnownHere(string user) => Read(user) != null;
        public static string EmailOf(string user) => Read(user)?.email;

        static string Hash(string pass, string salt)
        {
            using var kdf = new Rfc2898DeriveBytes(pass ?? "", Convert.FromBase64String(salt), Iterations, HashAlgorithmName.SHA256);
            return Convert.ToBase64String(kdf.GetBytes(32));
        }

        static Record Write(string user, string email, string pass)
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            var r = new Record { user = user, email = email, salt = Convert.ToBase64String(salt) };
            r.hash = Hash(pass, r.salt);
            Directory.CreateDirectory(Home(user));
            File.WriteAllText(FileOf(user), JsonUtility.ToJson(r));
            return r;
        }

        static bool ValidName(string user) => Regex.IsMatch(user, "^[A-Za-z0-9_]{3,16}$");

        /// <summary>Returns null on success (and signs in), or what is wrong.</summary>
        public static string Create(string user, string email, string pass, string confirm, bool terms, bool bringGuestHeroes)
        {
            user = (user ?? "").Trim();
            email = (email ?? "").Trim();
            if (!ValidName(user)) return "Usernames are 3 to 16 letters, numbers or _.";
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return "Enter a valid email address.";
            if ((pass ?? "").Length < 8) return "Use at least 8 characters.";
            if (pass != confirm) return "The passwords don't match.";
            if (!terms) return "Accept the Terms and Conditions to create an account.";
            if (KnownHere(user)) return "That username is already taken on this computer.";
            Write(user, email, pass);
            // The guest heroes move into the new account's save folder, where it has none of its own.
            if (bringGuestHeroes && Directory.Exists(GuestSaves))
            {
                string saves = Path.Combine(Home(user), "saves");
                Directory.CreateDirectory(saves);
                foreach (var f in Directory.GetFiles(GuestSaves, "slot*.json"))
                    if (!File.Exists(Path.Combine(saves, Path.GetFileName(f)))) File.Move(f, Path.Combine(saves, Path.GetFileName(f)));
            }
            return SignIn(user, pass);
        }

        /// <summary>Returns null on success, or why not. serverAccepted: the server has just accepted
        /// this name and password.</summary>
        public static string SignIn(string user, string pass, bool serverAccepted = false)
        {
            user = (user ?? "").Trim();
            var r = Read(user);
            if (r == null)
            {
                // An account this computer has not seen is kept here only once the server has
                // accepted its name and password (the login card asks it first).
                if (!serverAccepted || !ValidName(user)) return "No account by that name on this computer.";
                r = Write(user, null, pass);
            }
            else if (Hash(pass, r.salt) != r.hash) return "Wrong password.";
            SignedIn = true; IsGuest = false; Current = r.user;
            try { File.WriteAllText(LastFile, Current); } catch { }
            RealmSave.Folder = Path.Combine(Home(user), "saves");
            if (RealmNet.Enabled) RealmOnline.SignIn(Current, pass);
            return null;
        }

        /// <summary>The account kept here takes the password the server has just reset it to.</summary>
        public static void SetPassword(string user, string pass)
        {
            var r = Read(user);
            if (r != null) Write(r.user, r.email, pass);
        }

        public static void SignOut()
        {
            SignedIn = IsGuest = false;
            Current = null;
            RealmOnline.SignOut();
        }

        public static void PlayAsGuest()
        {
            SignedIn = IsGuest = true;
            Current = null;
            RealmSave.Folder = GuestSaves;
        }
    }
}
