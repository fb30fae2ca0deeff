/*
 * Holds the skill tables, the material catalogue and the static state for skill XP, carried
 * materials and the active food boost. Per-skill XP lives in Xp, indexed by SkillId. Level and
 * Progress work out levels from that XP on every call, using the squared curve in XpFor, and
 * FailChance combines the level with any boost. Add and Count keep the Pouch of item counts by
 * material id, CanCook checks level and ingredient counts, and Eat uses up a dish to set the boost
 * that Boost reads until it runs out. Load fills Xp and Pouch from save data, and Store copies
 * them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // Skills, the material economy and cooking boosts.
    // Harvest materials at fishing spots, palms, ore rocks and harvest plants; craft them up into goods worth far more.
    public static class Skills
    {
        /// <summary>
        /// Display names are picked by casting a SkillId to int (see GainXp and Eat), so their
        /// order has to follow the SkillId numbering; Icons, Where and Xp each also hold 13 entries
        /// in the same order.
        /// </summary>
        public static readonly string[] Names = { "Angling", "Pearl Diving", "Date Harvesting", "Culinary", "Quarrying", "Forging", "Timbering", "Masonry", "Kindling", "Artisanry", "Bowcraft", "Freerunning", "Sleight" };
        /// <summary>
        /// Icon keys, one per skill, in the same position order as Names.
        /// </summary>
        public static readonly string[] Icons = { "fishing-pole", "diving-helmet", "palm-tree", "cooking-pot", "mining", "anvil", "wood-axe", "castle", "fireball", "pearl-earring", "pocket-bow", "sprint", "shadow-follower" };
        /// <summary>
        /// Short location hints, one per skill, matched to Names by position.
        /// </summary>
        public static readonly string[] Where = {
            "The Corniche: fishing spots along the beach and off the breakwater pier",
            "The breakwater: pearl beds in the water beside the pier and the dhow",
            "Date palms: KLD plaza, Family Park and the heart of the Maze",
            "Any cooking fire: the Slayer Lodge, Warriors in KLD, the Marina plaza",
            "Al Ain: ore rocks in the Jebel Hafeet foothills",
            "Al Ain: the furnace and anvil in Al Jahili Fort",
            "Al Ain Oasis (ghaf), Jebel Hafeet (juniper), Corniche mangroves",
            "Your house: build furniture, floors and walls (My House portal in the Castle)",
            "Al Ain Training Grounds: burn logs at the braziers",
            "Al Ain Training Grounds: the loom and the jeweller's bench",
            "Al Ain Training Grounds: the bowyer's bench",
            "Al Ain Training Grounds: the obstacle course",
            "Al Ain Training Grounds: the souq stalls (mind the merchants)"
        };

        /// <summary>
        /// The declared size and the number of listed entries must match exactly or the array won't
        /// compile, so adding or removing a material means changing 99 too. Entries are grouped by
        /// skill only for reading; lookups go through Get by id. A needs list names ingredient ids,
        /// and a repeated id means that many of the item, as CanCook tallies them. The boost,
        /// boostLv and boostAll fields are set only on Cooking dishes and are read by Eat and
        /// Boost.
        /// </summary>
        public static readonly MaterialDef[] Materials = new MaterialDef[99] {
            // Kindling: fires you can burn and sell.
            new MaterialDef { id = "charcoal", name = "Ghaf charcoal", icon = "stone-pile", skill = SkillId.Kindling, level = 1, xp = 16, basePrice = 22, needs = new[] { "ghaf" }, desc = "Slow-burning charcoal for the souq grills." },
            new MaterialDef { id = "mangrovecoal", name = "Mangrove charcoal", icon = "stone-pile", skill = SkillId.Kindling, level = 15, xp = 34, basePrice = 48, needs = new[] { "mangrove" }, desc = "Dense and smokeless." },
            new MaterialDef { id = "bakhoor", name = "Bakhoor chips", icon = "cauldron", skill = SkillId.Kindling, level = 35, xp = 70, basePrice = 120, needs = new[] { "juniper", "sukkari" }, desc = "Wood chips soaked in date syrup and oils, for the incense burner." },
            new MaterialDef { id = "sidrembers", name = "Sidr embers", icon = "fireball", skill = SkillId.Kindling, level = 50, xp = 105, basePrice = 190, needs = new[] { "sidrwood" }, desc = "Embers that glow for a whole night in the majlis." },
            new MaterialDef { id = "samrsmoke", name = "Samr smoking wood", icon = "log", skill = SkillId.Kindling, level = 65, xp = 145, basePrice = 260, needs = new[] { "samr" }, desc = "For smoking fish the old way." },
            new MaterialDef { id = "frankresin", name = "Frankincense resin", icon = "crystal-cluster", skill = SkillId.Kindling, level = 80, xp = 200, basePrice = 420, needs = new[] { "frankincense" }, desc = "Golden resin, burned for kings." },
            new MaterialDef { id = "eternalflame", name = "Eternal flame", icon = "fireball", skill = SkillId.Kindling, level = 92, xp = 280, basePrice = 700, needs = new[] { "ancientghaf" }, desc = "A flame from the ancient ghaf that never quite goes out." },

            // Artisanry: weaving and Bedouin work.
            new MaterialDef { id = "palmbasket", name = "Khoos basket", icon = "coconuts", skill = SkillId.Artisanry, level = 1, xp = 18, basePrice = 30, needs = new[] { "khalas", "khalas" }, desc = "Palm fronds woven into a basket." },
            new MaterialDef { id = "sadu", name = "Sadu weave", icon = "scroll-unfurled", skill = SkillId.Artisanry, level = 12, xp = 36, basePrice = 70, needs = new[] { "lulu", "khenaizi" }, desc = "The Bedouin weave: red, black and white bands." },
            new MaterialDef { id = "copperring", name = "Pearl ring", icon = "pearl-earring", skill = SkillId.Artisanry, level = 20, xp = 52, basePrice = 110, needs = new[] { "bronzebar", "seedpearl" }, desc = "A bronze band set with a seed pearl." },
            new MaterialDef { id = "pearlnecklace", name = "Pearl necklace", icon = "pearl-earring", skill = SkillId.Artisanry, level = 35, xp = 92, basePrice = 260, needs = new[] { "goldbar", "danapearl" }, desc = "A gold chain of dana pearls." },
            new MaterialDef { id = "turqbangle", name = "Turquoise bangle", icon = "crystal-cluster", skill = SkillId.Artisanry, level = 65, xp = 145, basePrice = 520, needs = new[] { "goldbar", "turquoise" }, desc = "Gold and Hajar turquoise." },
            new MaterialDef { id = "pearlcirclet", name = "Black pearl circlet", icon = "crown", skill = SkillId.Artisanry, level = 80, xp = 205, basePrice = 900, needs = new[] { "cobaltbar", "blackpearl" }, desc = "Cobalt and black pearls." },
            new MaterialDef { id = "murtaesha", name = "Royal murtaesha", icon = "crown", skill = SkillId.Artisanry, level = 92, xp = 300, basePrice = 1600, needs = new[] { "starsteelbar", "royaldana" }, desc = "The great gold choker of the old courts." },

            // Bowcraft: bows and arrows.
            new MaterialDef { id = "arrowshafts", name = "Arrow shafts", icon = "arrow-cluster", skill = SkillId.Bowcraft, level = 1, xp = 14, basePrice = 12, needs = new[] { "ghaf" }, desc = "A bundle of straight ghaf shafts." },
            new MaterialDef { id = "ghafbow", name = "Ghaf shortbow", icon = "pocket-bow", skill = SkillId.Bowcraft, level = 10, xp = 32, basePrice = 60, needs = new[] { "ghaf", "ghaf" }, desc = "A light bow for a beginner." },
            new MaterialDef { id = "bronzearrows", name = "Bronze arrows", icon = "arrow-cluster", skill = SkillId.Bowcraft, level = 18, xp = 42, basePrice = 80, needs = new[] { "arrowshafts", "bronzebar" }, desc = "Shafts tipped with bronze." },
            new MaterialDef { id = "mangrovebow", name = "Mangrove bow", icon = "pocket-bow", skill = SkillId.Bowcraft, level = 30, xp = 72, basePrice = 160, needs = new[] { "mangrove", "mangrove" }, desc = "Dark and springy." },
            new MaterialDef { id = "ironarrows", name = "Iron arrows", icon = "arrow-cluster", skill = SkillId.Bowcraft, level = 40, xp = 88, basePrice = 190, needs = new[] { "arrowshafts", "ironbar" }, desc = "Heavy heads for heavy hides." },
            new MaterialDef { id = "juniperbow", name = "Juniper longbow", icon = "pocket-bow", skill = SkillId.Bowcraft, level = 50, xp = 112, basePrice = 300, needs = new[] { "juniper", "juniper" }, desc = "Mountain wood from Jebel Hafeet." },
            new MaterialDef { id = "samrbow", name = "Samr recurve", icon = "pocket-bow", skill = SkillId.Bowcraft, level = 70, xp = 170, basePrice = 560, needs = new[] { "samr", "samr" }, desc = "Desert acacia, bent twice." },
            new MaterialDef { id = "frankbow", name = "Frankincense warbow", icon = "pocket-bow", skill = SkillId.Bowcraft, level = 88, xp = 250, basePrice = 1100, needs = new[] { "frankincense", "frankincense" }, desc = "Fragrant, golden, terrifying." },

            // Freerunning: marks of proof.
            new MaterialDef { id = "mark_wall", name = "Wall vault mark", icon = "sprint", skill = SkillId.Freerunning, level = 1, xp = 14, basePrice = 6, desc = "Proof you cleared the mud-brick wall." },
            new MaterialDef { id = "mark_beam", name = "Beam walk mark", icon = "sprint", skill = SkillId.Freerunning, level = 20, xp = 34, basePrice = 14, desc = "Across the palm-trunk beam without a wobble." },
            new MaterialDef { id = "mark_roof", name = "Rooftop gap mark", icon = "sprint", skill = SkillId.Freerunning, level = 40, xp = 64, basePrice = 28, desc = "The leap between the barjeel towers." },
            new MaterialDef { id = "mark_minaret", name = "Tower climb mark", icon = "sprint", skill = SkillId.Freerunning, level = 60, xp = 104, basePrice = 46, desc = "Up the watchtower and down the rope." },
            new MaterialDef { id = "mark_falcon", name = "Falcon leap mark", icon = "sprint", skill = SkillId.Freerunning, level = 80, xp = 165, basePrice = 75, desc = "The last leap, into the sand pit, like a stooping falcon." },

            // Sleight: nimble work at the stalls.
            new MaterialDef { id = "spicepouch", name = "Spice pouch", icon = "swap-bag", skill = SkillId.Sleight, level = 1, xp = 12, basePrice = 18, desc = "Saffron and cardamom, lifted from the spice stall." },
            new MaterialDef { id = "silvercoin", name = "Old silver riyal", icon = "two-coins", skill = SkillId.Sleight, level = 20, xp = 30, basePrice = 45, desc = "A Maria Theresa thaler, still shiny." },
            new MaterialDef { id = "perfumevial", name = "Oud perfume vial", icon = "health-potion", skill = SkillId.Sleight, level = 40, xp = 58, basePrice = 95, desc = "A tiny bottle worth a week's wages." },
            new MaterialDef { id = "goldbangle", name = "Gold bangle", icon = "pearl-earring", skill = SkillId.Sleight, level = 60, xp = 98, basePrice = 190, desc = "From the gold souq's back table." },
            new MaterialDef { id = "sultanseal", name = "Sultan's seal", icon = "key", skill = SkillId.Sleight, level = 85, xp = 170, basePrice = 420, desc = "Nobody will ever know. Probably." },

            // Fishing.
            new MaterialDef { id = "hamour", name = "Hamour", icon = "tropical-fish", skill = SkillId.Fishing, level = 1, xp = 12, basePrice = 14, desc = "The Gulf's favourite grouper." },
            new MaterialDef { id = "safi", name = "Safi", icon = "tropical-fish", skill = SkillId.Fishing, level = 5, xp = 20, basePrice = 24, desc = "Rabbitfish from the reef by the beach." },
            new MaterialDef { id = "kanaad", name = "Kanaad", icon = "angler-fish", skill = SkillId.Fishing, level = 12, xp = 34, basePrice = 46, desc = "Kingfish, caught off the end of the pier." },
            new MaterialDef { id = "sherry", name = "Sherry", icon = "angler-fish", skill = SkillId.Fishing, level = 20, xp = 52, basePrice = 72, desc = "Spangled emperor. Proud and rare." },
            // Pearl diving.
            new MaterialDef { id = "seedpearl", name = "Seed pearl", icon = "oyster-pearl", skill = SkillId.PearlDiving, level = 1, xp = 15, basePrice = 20, desc = "Small, but the divers of old lived on them." },
            new MaterialDef { id = "gulfpearl", name = "Gulf pearl", icon = "oyster-pearl", skill = SkillId.PearlDiving, level = 8, xp = 32, basePrice = 62, desc = "Round, white, worth the breath." },
            new MaterialDef { id = "danapearl", name = "Dana pearl", icon = "pearl-earring", skill = SkillId.PearlDiving, level = 18, xp = 72, basePrice = 190, desc = "A great pearl of the old trade. Merchants fight over these." },
            // Date palms.
            new MaterialDef { id = "khalas", name = "Khalas dates", icon = "coconuts", skill = SkillId.Harvesting, level = 1, xp = 10, basePrice = 10, desc = "Golden, soft, the dates every majlis serves." },
            new MaterialDef { id = "lulu", name = "Lulu dates", icon = "coconuts", skill = SkillId.Harvesting, level = 6, xp = 18, basePrice = 19, desc = "Round and sweet." },
            new MaterialDef { id = "khenaizi", name = "Khenaizi dates", icon = "coconuts", skill = SkillId.Harvesting, level = 14, xp = 30, basePrice = 38, desc = "Dark, rich, from the oldest palms." },
            // Mining (Jebel Hafeet / Al Jahili ore rocks).
            new MaterialDef { id = "copper", name = "Copper ore", icon = "stone-pile", skill = SkillId.Mining, level = 1, xp = 12, basePrice = 10, desc = "Smelts into bronze bars." },
            new MaterialDef { id = "iron", name = "Iron ore", icon = "stone-pile", skill = SkillId.Mining, level = 15, xp = 25, basePrice = 35, desc = "Smelts into iron bars (Forging 15)." },
            new MaterialDef { id = "goldore", name = "Gold ore", icon = "crystal-cluster", skill = SkillId.Mining, level = 30, xp = 40, basePrice = 90, desc = "Smelts into gold bars (Forging 30)." },
            new MaterialDef { id = "cobalt", name = "Cobalt ore", icon = "crystal-cluster", skill = SkillId.Mining, level = 45, xp = 60, basePrice = 260, desc = "Deep blue, from high on Jebel Hafeet (Forging 45)." },
            // Woodcutting.
            new MaterialDef { id = "ghaf", name = "Ghaf logs", icon = "log", skill = SkillId.Woodcutting, level = 1, xp = 10, basePrice = 8, desc = "From the UAE's national tree. Handles for Bronze and Iron weapons." },
            new MaterialDef { id = "mangrove", name = "Mangrove logs", icon = "log", skill = SkillId.Woodcutting, level = 15, xp = 26, basePrice = 30, desc = "From the Corniche's mangroves. Handles for Steel and Falcon Gold." },
            new MaterialDef { id = "juniper", name = "Juniper logs", icon = "log", skill = SkillId.Woodcutting, level = 35, xp = 55, basePrice = 120, desc = "From the slopes of Jebel Hafeet. Handles for Sunfire." },
            // Construction: wood and stone for the home you build at your portal.
            new MaterialDef { id = "plank_ghaf", name = "Ghaf planks", icon = "log", skill = SkillId.Construction, level = 1, xp = 0, basePrice = 25, desc = "Cut from ghaf logs at Yusuf's sawmill. Simple furniture and floors." },
            new MaterialDef { id = "plank_mangrove", name = "Mangrove planks", icon = "log", skill = SkillId.Construction, level = 20, xp = 0, basePrice = 60, desc = "Dark mangrove wood for parquet, sofas and shelves." },
            new MaterialDef { id = "plank_juniper", name = "Juniper planks", icon = "log", skill = SkillId.Construction, level = 45, xp = 0, basePrice = 160, desc = "Fine juniper for four-posters, libraries and portals." },
            new MaterialDef { id = "nails", name = "Box of nails", icon = "metal-bar", skill = SkillId.Construction, level = 1, xp = 0, basePrice = 60, desc = "From Yusuf, or smithed from iron." },
            new MaterialDef { id = "marble", name = "Marble block", icon = "stone-pile", skill = SkillId.Construction, level = 40, xp = 0, basePrice = 1500, desc = "For marble floors, fireplaces, pools and tables. Mariam sells it." },
            new MaterialDef { id = "goldleaf", name = "Gold leaf", icon = "metal-bar", skill = SkillId.Construction, level = 60, xp = 0, basePrice = 3000, desc = "Gilding for the finest rooms. Mariam sells it." },
            // Smithing
            new MaterialDef { id = "bronzebar", name = "Bronze bar", icon = "metal-bar", skill = SkillId.Smithing, level = 1, xp = 12, basePrice = 30, needs = new[] { "copper" }, desc = "Forge Bronze gear at the anvil." },
            new MaterialDef { id = "ironbar", name = "Iron bar", icon = "metal-bar", skill = SkillId.Smithing, level = 15, xp = 24, basePrice = 90, needs = new[] { "iron" }, desc = "Forge Iron and Steel gear at the anvil." },
            new MaterialDef { id = "goldbar", name = "Gold bar", icon = "metal-bar", skill = SkillId.Smithing, level = 30, xp = 44, basePrice = 240, needs = new[] { "goldore" }, desc = "Forge Falcon Gold gear at the anvil." },
            new MaterialDef { id = "cobaltbar", name = "Cobalt bar", icon = "metal-bar", skill = SkillId.Smithing, level = 45, xp = 80, basePrice = 640, needs = new[] { "cobalt" }, desc = "With gold bars, forges Sunfire gear." },
            // Cooking: eat a dish for a 15-minute skill boost.
            new MaterialDef { id = "grilledhamour", name = "Grilled hamour", icon = "fish-smoking", skill = SkillId.Cooking, level = 1, xp = 18, basePrice = 32, needs = new[] { "hamour" }, boost = SkillId.Fishing, boostLv = 2, desc = "Eat: +2 Angling for 15 minutes." },
            new MaterialDef { id = "luqaimat", name = "Luqaimat", icon = "donut", skill = SkillId.Cooking, level = 4, xp = 24, basePrice = 36, needs = new[] { "khalas", "khalas" }, boost = SkillId.Harvesting, boostLv = 2, desc = "Golden dumplings in date syrup. Eat: +2 Date Harvesting for 15 minutes." },
            new MaterialDef { id = "machboos", name = "Machboos", icon = "cauldron", skill = SkillId.Cooking, level = 10, xp = 46, basePrice = 90, needs = new[] { "safi", "lulu" }, boost = SkillId.Cooking, boostLv = 3, desc = "Spiced rice and fish. Eat: +3 Culinary for 15 minutes." },
            new MaterialDef { id = "saloona", name = "Kanaad saloona", icon = "cauldron", skill = SkillId.Cooking, level = 16, xp = 70, basePrice = 155, needs = new[] { "kanaad", "khenaizi" }, boost = SkillId.Mining, boostLv = 3, desc = "A slow stew. Eat: +3 Quarrying for 15 minutes." },
            // New catches (fishing 30 to 96).
            new MaterialDef { id = "shaari", name = "Shaari", icon = "tropical-fish", skill = SkillId.Fishing, level = 30, xp = 70, basePrice = 95, desc = "Spangled emperor's cousin, off the breakwater." },
            new MaterialDef { id = "jesh", name = "Jesh", icon = "angler-fish", skill = SkillId.Fishing, level = 40, xp = 92, basePrice = 130, desc = "Golden trevally that fight to the last." },
            new MaterialDef { id = "sultanibrahim", name = "Sultan Ibrahim", icon = "tropical-fish", skill = SkillId.Fishing, level = 52, xp = 118, basePrice = 180, desc = "Red mullet: small, sweet, prized." },
            new MaterialDef { id = "yemah", name = "Gulf tuna", icon = "angler-fish", skill = SkillId.Fishing, level = 64, xp = 150, basePrice = 260, desc = "Fast and heavy. Bring a strong line." },
            new MaterialDef { id = "barracuda", name = "Barracuda", icon = "angler-fish", skill = SkillId.Fishing, level = 76, xp = 190, basePrice = 380, desc = "All teeth." },
            new MaterialDef { id = "sailfish", name = "Sailfish", icon = "angler-fish", skill = SkillId.Fishing, level = 88, xp = 240, basePrice = 560, desc = "The fastest fish in the Gulf." },
            new MaterialDef { id = "abyssgrouper", name = "Abyssal grouper", icon = "angler-fish", skill = SkillId.Fishing, level = 96, xp = 300, basePrice = 900, desc = "A hamour as old as the Realm, from the deep water." },
            // New pearls.
            new MaterialDef { id = "rosepearl", name = "Rose pearl", icon = "oyster-pearl", skill = SkillId.PearlDiving, level = 30, xp = 100, basePrice = 300, desc = "Blush pink, from the outer beds." },
            new MaterialDef { id = "blackpearl", name = "Black pearl", icon = "pearl-earring", skill = SkillId.PearlDiving, level = 45, xp = 140, basePrice = 520, desc = "Dark as the Gulf at night." },
            new MaterialDef { id = "moonpearl", name = "Moon pearl", icon = "pearl-earring", skill = SkillId.PearlDiving, level = 60, xp = 185, basePrice = 820, desc = "Silver, and it seems to glow." },
            new MaterialDef { id = "royaldana", name = "Royal dana", icon = "pearl-earring", skill = SkillId.PearlDiving, level = 75, xp = 240, basePrice = 1300, desc = "A pearl for a sheikh's dagger." },
            new MaterialDef { id = "abysspearl", name = "Abyssal pearl", icon = "pearl-earring", skill = SkillId.PearlDiving, level = 90, xp = 310, basePrice = 2200, desc = "From the deepest bed. Few divers come back with one." },
            // New dates.
            new MaterialDef { id = "sukkari", name = "Sukkari dates", icon = "coconuts", skill = SkillId.Harvesting, level = 25, xp = 52, basePrice = 60, desc = "Sweet as their name." },
            new MaterialDef { id = "barhi", name = "Barhi dates", icon = "coconuts", skill = SkillId.Harvesting, level = 35, xp = 70, basePrice = 85, desc = "Eaten yellow and crunchy." },
            new MaterialDef { id = "medjool", name = "Medjool dates", icon = "coconuts", skill = SkillId.Harvesting, level = 50, xp = 98, basePrice = 130, desc = "Big, soft, the king of dates." },
            new MaterialDef { id = "fard", name = "Fard dates", icon = "coconuts", skill = SkillId.Harvesting, level = 62, xp = 125, basePrice = 175, desc = "Dark, dry, they keep for a year." },
            new MaterialDef { id = "nabtatsaif", name = "Nabtat Saif dates", icon = "coconuts", skill = SkillId.Harvesting, level = 75, xp = 160, basePrice = 250, desc = "From the oldest palms of the Al Ain oasis." },
            new MaterialDef { id = "goldendates", name = "Golden dates", icon = "coconuts", skill = SkillId.Harvesting, level = 90, xp = 215, basePrice = 420, desc = "A rare palm that fruits gold. Some say it's real gold." },
            // New ores.
            new MaterialDef { id = "chromite", name = "Chromite ore", icon = "crystal-cluster", skill = SkillId.Mining, level = 58, xp = 82, basePrice = 420, desc = "Black and heavy, from the Hajar slopes (Forging 58)." },
            new MaterialDef { id = "turquoise", name = "Turquoise", icon = "crystal-cluster", skill = SkillId.Mining, level = 70, xp = 105, basePrice = 650, desc = "Sky-blue stone from old Hafeet mines." },
            new MaterialDef { id = "meteorite", name = "Meteorite iron", icon = "crystal-cluster", skill = SkillId.Mining, level = 82, xp = 140, basePrice = 980, desc = "Fallen from the sky into the sands (Forging 82)." },
            new MaterialDef { id = "starsteelore", name = "Starsteel ore", icon = "crystal-cluster", skill = SkillId.Mining, level = 94, xp = 190, basePrice = 1500, desc = "It hums when you touch it (Forging 94)." },
            // New woods.
            new MaterialDef { id = "sidrwood", name = "Sidr logs", icon = "log", skill = SkillId.Woodcutting, level = 50, xp = 80, basePrice = 180, desc = "Hard, twisted, sacred jujube wood." },
            new MaterialDef { id = "samr", name = "Samr logs", icon = "log", skill = SkillId.Woodcutting, level = 65, xp = 108, basePrice = 270, desc = "Desert acacia, red-hearted." },
            new MaterialDef { id = "frankincense", name = "Frankincense wood", icon = "log", skill = SkillId.Woodcutting, level = 80, xp = 145, basePrice = 420, desc = "Resin-soaked; the whole camp smells of it." },
            new MaterialDef { id = "ancientghaf", name = "Ancient ghaf logs", icon = "log", skill = SkillId.Woodcutting, level = 92, xp = 200, basePrice = 700, desc = "From ghafs older than the forts." },
            // New smelts.
            new MaterialDef { id = "chromebar", name = "Chrome bar", icon = "metal-bar", skill = SkillId.Smithing, level = 58, xp = 110, basePrice = 1100, needs = new[] { "chromite" }, desc = "Hard bright metal for the finest fittings." },
            new MaterialDef { id = "meteorbar", name = "Meteor bar", icon = "metal-bar", skill = SkillId.Smithing, level = 82, xp = 165, basePrice = 2400, needs = new[] { "meteorite" }, desc = "Star iron, folded at the furnace." },
            new MaterialDef { id = "starsteelbar", name = "Starsteel bar", icon = "metal-bar", skill = SkillId.Smithing, level = 94, xp = 230, basePrice = 3800, needs = new[] { "starsteelore" }, desc = "The last metal: it glows faintly blue." },
            // New foods.
            new MaterialDef { id = "chabab", name = "Chabab pancakes", icon = "donut", skill = SkillId.Cooking, level = 22, xp = 80, basePrice = 120, needs = new[] { "sukkari" }, boost = SkillId.Smithing, boostLv = 3, desc = "Saffron pancakes with date syrup. Eat: +3 Forging for 15 minutes." },
            new MaterialDef { id = "madrooba", name = "Madrooba", icon = "cauldron", skill = SkillId.Cooking, level = 32, xp = 110, basePrice = 200, needs = new[] { "shaari", "khalas" }, boost = SkillId.PearlDiving, boostLv = 4, desc = "Salted fish stew, beaten smooth. Eat: +4 Pearl Diving for 15 minutes." },
            new MaterialDef { id = "jeshgrill", name = "Grilled jesh", icon = "fish-smoking", skill = SkillId.Cooking, level = 42, xp = 140, basePrice = 260, needs = new[] { "jesh" }, boost = SkillId.Fishing, boostLv = 5, desc = "Charcoal-grilled trevally. Eat: +5 Angling for 15 minutes." },
            new MaterialDef { id = "harees", name = "Harees", icon = "cauldron", skill = SkillId.Cooking, level = 55, xp = 175, basePrice = 380, needs = new[] { "barhi", "sultanibrahim" }, boost = SkillId.Woodcutting, boostLv = 5, desc = "Slow-beaten wheat and meat. Eat: +5 Timbering for 15 minutes." },
            new MaterialDef { id = "tunamachboos", name = "Tuna machboos", icon = "cauldron", skill = SkillId.Cooking, level = 68, xp = 215, basePrice = 560, needs = new[] { "yemah", "medjool" }, boost = SkillId.Cooking, boostLv = 6, desc = "Spiced rice and Gulf tuna. Eat: +6 Culinary for 15 minutes." },
            new MaterialDef { id = "thareed", name = "Thareed", icon = "cauldron", skill = SkillId.Cooking, level = 80, xp = 260, basePrice = 820, needs = new[] { "barracuda", "fard" }, boost = SkillId.Construction, boostLv = 6, desc = "Bread soaked in a rich stew. Eat: +6 Masonry for 15 minutes." },
            new MaterialDef { id = "feast", name = "Feast of the Watch", icon = "cauldron", skill = SkillId.Cooking, level = 94, xp = 330, basePrice = 1500, needs = new[] { "sailfish", "nabtatsaif" }, boost = SkillId.Fishing, boostAll = true, boostLv = 4, desc = "A platter for a majlis. Eat: +4 every skill for 15 minutes." },
        };

        /// <summary>
        /// Finds a material definition by its string id, scanning the whole catalogue.
        /// </summary>
        public static MaterialDef Get(string id)
        {
            // Array.Find walks the array in order and returns the first match, so with a duplicate
            // id the earlier entry wins; an unknown id gives null, which Load uses to drop save
            // entries it doesn't recognise.
            return Array.Find(Materials, m => m.id == id);
        }

        // Levels run 1 to 99.
        public static readonly int[] Xp = new int[13];
        /// <summary>
        /// Carried item counts keyed by material id; Add removes any entry that reaches zero or
        /// below, so a missing key and a zero count mean the same thing to Count.
        /// </summary>
        public static readonly Dictionary<string, int> Pouch = new Dictionary<string, int>();

        // When set, crafting never fails.
        public static bool NeverFail;

        /// <summary>
        /// XP needed to reach a level, from a squared curve starting at 0 for level 1.
        /// </summary>
        public static int XpFor(int level)
        {
            // Worked values: level 2 needs 30, level 10 needs 30*81 = 2430, level 11 needs 3000,
            // and level 99 needs 30*98*98 = 288120, which fits easily in an int.
            return 30 * (level - 1) * (level - 1);
        }

        /// <summary>
        /// Chance from 0.02 to 0.35 that a craft fails, shrinking as the effective skill level
        /// climbs above the material's level.
        /// </summary>
        public static float FailChance(SkillId s, int materialLevel)
        {
            // The NeverFail switch skips the formula entirely.
            if (NeverFail)
            {
                return 0f;
            }
            // Effective level is the real level plus any active food boost; every level above the
            // material's level takes 0.015 off the 0.35 base. Example: level 30 working a level 10
            // material gives 0.35 - 20*0.015 = 0.05.
            float chance = 0.35f - (Level(s) + Boost(s) - materialLevel) * 0.015f;
            // Below the material's level the raw value goes over 0.35 and is capped there; from 22
            // levels above it the value would drop under 0.02 and stays at that floor (22 levels
            // gives 0.35 - 0.33 = 0.02).
            return Mathf.Clamp(chance, 0.02f, 0.35f);
        }

        /// <summary>
        /// Level worked out fresh from stored XP on each call; it does not include food boosts.
        /// </summary>
        public static int Level(SkillId s)
        {
            int lv = 1;
            // Climbs one level at a time while the XP covers the next threshold, up to 98 steps,
            // stopping at 99. Example: 2430 XP passes XpFor(10) = 2430 but not XpFor(11) = 3000,
            // so the result is 10.
            while (lv < 99 && Xp[(int)s] >= XpFor(lv + 1))
            {
                lv++;
            }
            return lv;
        }

        /// <summary>
        /// Fraction from 0 to 1 of the way through the current level, for progress bars.
        /// </summary>
        public static float Progress(SkillId s)
        {
            int lv = Level(s);
            // At the top level there is no next threshold, so the bar shows full instead of
            // dividing past level 99.
            if (lv >= 99)
            {
                return 1f;
            }
            // XP earned since the current level's threshold over the width of the level. Example:
            // 2700 XP at level 10 gives (2700-2430)/(3000-2430) = 270/570, about 0.47. The width
            // is never zero because the curve rises strictly.
            return (float)(Xp[(int)s] - XpFor(lv)) / (XpFor(lv + 1) - XpFor(lv));
        }

        /// <summary>
        /// How many of a material are carried, 0 when none.
        /// </summary>
        public static int Count(string id)
        {
            int n;
            return Pouch.TryGetValue(id, out n) ? n : 0;
        }

        /// <summary>
        /// Changes a pouch count by n; pass a negative n to take items away.
        /// </summary>
        public static void Add(string id, int n = 1)
        {
            // Only gains are reported to the tutorial and story quest hooks, and this happens
            // before the pouch is updated; removals and zero changes stay silent.
            if (n > 0)
            {
                Tutorial.OnGather(id, n);
                StoryQuest.Gather(id, n);
            }
            // Starting from Count means a new id begins at 0; the id is not checked against the
            // catalogue here.
            Pouch[id] = Count(id) + n;
            // Taking away more than is held, such as Add(id, -3) with 2 held, gives -1, and the
            // entry is dropped instead of going negative; Add(id, 0) on a missing id adds an entry
            // and removes it at once.
            if (Pouch[id] <= 0)
            {
                Pouch.Remove(id);
            }
        }

        /// <summary>
        /// Adds XP to one skill and announces a level-up.
        /// </summary>
        public static void GainXp(SkillId s, int amount)
        {
            // Remembers the level from before the gain to tell whether this gain crossed a
            // threshold.
            int before = Level(s);
            Xp[(int)s] += amount;
            // The seasonal counter gets the same raw amount whether or not a level was gained.
            Season.AddXp(amount);
            // A gain big enough to cross several levels still shows one banner, naming only the
            // new level.
            if (Level(s) > before)
            {
                RealmHUD.Banner(Names[(int)s] + " level " + Level(s), "New catches and recipes may be open to you", UIKit.Accent2);
                RealmAudio.Play(Sfx.LevelUp, 1f, 0.05f);
            }
        }

        /// <summary>
        /// True when the skill level is high enough and the pouch holds every ingredient in the
        /// needed amounts; it neither takes the ingredients nor rolls FailChance.
        /// </summary>
        public static bool CanCook(MaterialDef m)
        {
            // The level check uses Level without Boost, so a food boost lowers the fail chance but
            // never unlocks a recipe early. The Crafted check comes first, and foreach then relies
            // on needs being present for any material that passes it.
            if (!m.Crafted || Level(m.skill) < m.level)
            {
                return false;
            }
            var need = new Dictionary<string, int>();
            // Tallies repeated ids into counts; luqaimat's { "khalas", "khalas" } becomes khalas =
            // 2.
            foreach (string n in m.needs)
            {
                int c;
                need[n] = need.TryGetValue(n, out c) ? c + 1 : 1;
            }
            foreach (var kv in need)
            {
                // Each tallied ingredient must be held in at least that amount, so luqaimat needs
                // two khalas in the pouch, not one.
                if (Count(kv.Key) < kv.Value)
                {
                    return false;
                }
            }
            return true;
        }

        // ------------------------------------------------------------
        // Cooking boosts (15 minutes, the last dish eaten counts)
        // ------------------------------------------------------------

        public static MaterialDef Boosted { get; private set; }
        /// <summary>
        /// Time.time value in seconds at which the current boost runs out. Boosted holds only one
        /// dish, so eating another replaces the earlier boost instead of stacking with it.
        /// </summary>
        public static float BoostUntil { get; private set; }

        // Eat a cooked dish for its temporary skill boost.
        public static void Eat(Hero hero, MaterialDef m)
        {
            // Does nothing without a hero, for a dish whose Edible flag is not set, or when none
            // is carried.
            if (hero == null || !m.Edible || Count(m.id) <= 0)
            {
                return;
            }
            // Takes one of the dish out of the pouch before the boost is applied.
            Add(m.id, -1);
            Boosted = m;
            // 900 seconds is the 15 minutes named in the dish descriptions; the timer restarts on
            // every meal.
            BoostUntil = Time.time + 900f;
            RealmAudio.Play(Sfx.Potion, 1f, 0.05f);
            // For a boostAll dish the boost field is not used in the text or in Boost, which is
            // why the feast can carry Fishing there and still boost every skill.
            string what = m.boostAll ? "every skill" : Names[(int)m.boost];
            // The floating text appears 2.4 units above the hero's position.
            Fx.DamageNumber(hero.transform.position + Vector3.up * 2.4f, "+" + m.boostLv + " " + what, new Color(0.5f, 1f, 0.6f), 1f, Fx.Kind.Text);
            RealmGame.Toast(m.name + ": +" + m.boostLv + " " + what + " for 15 minutes", new Color(0.6f, 1f, 0.7f));
        }

        /// <summary>
        /// Extra levels the active dish gives this skill, or 0.
        /// </summary>
        public static int Boost(SkillId s)
        {
            // An expired boost is not cleared here, only ignored once Time.time reaches
            // BoostUntil. A dish for another skill gives nothing unless it has boostAll.
            if (Boosted == null || Time.time >= BoostUntil || (!Boosted.boostAll && Boosted.boost != s))
            {
                return 0;
            }
            return Boosted.boostLv;
        }

        // ------------------------------------------------------------
        // Save hooks
        // ------------------------------------------------------------

        public static void Load(SaveData s)
        {
            // Every one of the 13 slots is reset, so a missing save, a missing array or a shorter
            // array leaves the remaining skills at 0 XP; extra saved values beyond 13 are ignored.
            for (int i = 0; i < Xp.Length; i++)
            {
                Xp[i] = s != null && s.skillXp != null && i < s.skillXp.Length ? s.skillXp[i] : 0;
            }
            // Clearing first stops items from an earlier session surviving into the loaded one.
            Pouch.Clear();
            if (s != null && s.pouch != null)
            {
                foreach (var p in s.pouch)
                {
                    // Skips null entries, ids that Get doesn't find in the catalogue, and counts
                    // of zero or less, keeping the pouch rule that stored counts are positive.
                    // With a repeated id, the later entry overwrites the earlier one.
                    if (p != null && Get(p.id) != null && p.count > 0)
                    {
                        Pouch[p.id] = p.count;
                    }
                }
            }
        }

        /// <summary>
        /// Writes XP and pouch into the given save object, which must not be null. The active food
        /// boost is not written, so it does not carry across Store and Load.
        /// </summary>
        public static void Store(SaveData s)
        {
            // Clone gives the save its own array, so later XP gains don't change data already
            // handed to the save.
            s.skillXp = (int[])Xp.Clone();
            // A fresh list replaces whatever pouch the save held, so items sold or eaten since the
            // last save are not left behind.
            s.pouch = new List<PouchSave>();
            foreach (var kv in Pouch)
            {
                // Entries follow the dictionary's enumeration order.
                s.pouch.Add(new PouchSave { id = kv.Key, count = kv.Value });
            }
        }
    }
}
