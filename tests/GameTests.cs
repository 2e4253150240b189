/*
 * Runs the built game as a child process in a temporary folder, feeds it a whole script of
 * commands and checks the printed message and status lines. The game reads and writes
 * PlayerPrefs.txt in its working directory, so each folder holds its own profile. Passing the same
 * folder to PlayIn again carries a saved profile into the next run. Assertions pick lines by
 * prefix and rely on the host's status format and on the order in which messages print.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Each test types commands at the game as the README starts it, in a fresh folder with its own profile.
public class GameTests
{
    /// <summary>
    /// The z positions driven to in turn, 40 to 160 in steps of 15; the tests treat each one as the
    /// spot of one of level 1's nine coins.
    /// </summary>
    static readonly string[] Coins = new[] { 40, 55, 70, 85, 100, 115, 130, 145, 160 }.Select(z => "drive 0 0 " + z).ToArray();
    static readonly string[] Level1 = Coins.Prepend("start 1").ToArray();
    /// <summary>
    /// 98 locked entries; after the two leading values of an OnProfileLoaded line this makes 100
    /// numbers, one per level.
    /// </summary>
    static readonly string Locked = string.Concat(Enumerable.Repeat(" -1", 98));

    static string[] PlayIn(string folder, params string[] commands)
    {
        var game = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Game.dll"))
        {
            WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true
        });
        // All commands go in at once and input is then closed, so the game's read loop meets end
        // of input and exits, which lets ReadToEnd return.
        game.StandardInput.WriteLine(string.Join("\n", commands));
        game.StandardInput.Close();
        return game.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    static string[] Play(params string[] commands) => PlayIn(Directory.CreateTempSubdirectory().FullName, commands);

    static string[] Lines(string[] output, string start) => output.Where(l => l.StartsWith(start)).ToArray();

    [Fact]
    public void StartBuildsTheLayoutsWithCoinsAndPutsTheCarOnTheLastTrack()
    {
        // Level 2 has two layouts, which gives 18 coins and 2 tracks. The car ends on the second
        // layout at x 40, at y 0.5 over a road top of 0, with the camera 3 up and 8 back.
        Assert.StartsWith("car (40.0, 0.5, 0.0) camera (40.0, 3.5, -8.0) coins 18 tracks 2 environment 1 ", Play("start 2").Last());
    }

    [Fact]
    public void ClockReportsTheRunningTotalEverySecond()
    {
        // The clock counts from zero again after restart, so 1.5 s more reports only 1.
        Assert.Equal(new[] { "OnLevelTimeUpdateUI 1", "OnLevelTimeUpdateUI 2", "OnLevelTimeUpdateUI 1" }, Lines(Play("start 1", "wait 3", "restart", "wait 1.5"), "OnLevelTimeUpdateUI"));
    }

    [Fact]
    public void CoinGivesItsPointsOnceAndIsGone()
    {
        var output = Play("start 1", "drive 0 0 40", "drive 0 0 20", "drive 0 0 40");
        Assert.Equal(new[] { "OnCoinPickUpUI 10" }, Lines(output, "OnCoinPickUpUI"));
        // Lines(...)[1] is the status after the first drive, showing one coin fewer than 9;
        // driving back to z 40 finds nothing more.
        Assert.Contains(" coins 8 ", Lines(output, "car ")[1]);
    }

    [Fact]
    public void SignTurnsTowardTheNearestCoin()
    {
        var status = Lines(Play("start 1", "drive 0 0 60"), "car ");
        // After start the coin at z 40 is ahead, so the sign reads 0. From z 60 the nearest coin
        // is the one at 55, behind the car, so the sign turns to 180.
        Assert.Contains(" nearest coin_(0.0, 1.2, 40.0) sign 0 ", status[0]);
        Assert.Contains(" nearest coin_(0.0, 1.2, 55.0) sign 180 ", status[1]);
    }

    [Fact]
    public void TouchingTheTerrainPutsTheCarBackOnTheRoad()
    {
        var output = Play("start 1", "drive 0 0 30", "drive 20 0 30");
        // Driving off the road to x 20 makes the car touch the terrain, and it is put back on the
        // track at (0, 0.5, 30).
        Assert.StartsWith("car (0.0, 0.5, 30.0) ", output.Last());
        Assert.Contains("0.15", output);
    }

    [Fact]
    public void LastCoinCompletesTheLevelAndUnlocksTheNext()
    {
        var output = Play(Level1.Append("stars").ToArray());
        // 90 points come from nine coins at 10 each. The profile then shows 3 stars for level 1
        // and 0 for level 2, now unlocked.
        Assert.Equal(new[] { "OnLevelCompleteUI 90 3 3" }, Lines(output, "OnLevelCompleteUI"));
        Assert.Equal("OnProfileLoaded 3 0" + Locked, Lines(output, "OnProfileLoaded").Last());

        // Replaying level 1 keeps level 2's stars, and the last level, with none after it to unlock, is saved.
        var level2 = Coins.Select(c => c.Replace(" 0 0 ", " 40 0 ")).Concat(Coins).Prepend("start 2").Append("menu");
        // Level 2's coins lie on both of its layouts, at x 40 and at x 0; replaying level 1
        // afterwards leaves level 2's 3 stars in place.
        Assert.Equal("OnProfileLoaded 3 3 0" + Locked[3..], Lines(Play(level2.Concat(Level1).Append("stars").ToArray()), "OnProfileLoaded").Last());
        var levels = Path.Combine(AppContext.BaseDirectory, "Resources", "Levels");
        // Gives level 100 the layout of level 1, so the same nine drives complete it; the copy
        // stays in the build output for later runs.
        File.Copy(Path.Combine(levels, "level1.txt"), Path.Combine(levels, "level100.txt"), true);
        var folder = Directory.CreateTempSubdirectory().FullName;
        Assert.Single(Lines(PlayIn(folder, Coins.Prepend("start 100").ToArray()), "OnLevelCompleteUI 90 "));
        // A run with no commands prints only the startup lines; the saved profile ends with level
        // 100's 3 stars.
        Assert.EndsWith(" -1 3", Lines(PlayIn(folder), "OnProfileLoaded")[0]);
    }

    [Fact]
    public void RestartBringsTheCoinsAndTheCarBackAndCountsFromZero()
    {
        var output = Play(Coins.Prepend("restart").Prepend("drive 0 0 40").Prepend("start 1").ToArray());
        // Status [2] follows the restart: the car is back at the start and all 9 coins have
        // returned, and the coin taken before the restart is counted again after it.
        Assert.StartsWith("car (0.0, 0.5, 0.0) camera (0.0, 3.5, -8.0) coins 9 tracks 1 ", Lines(output, "car ")[2]);
        Assert.Equal(new[] { "OnCoinPickUpUI 10", "OnCoinPickUpUI 10" }, Lines(output, "OnCoinPickUpUI").Take(2));
        Assert.Single(Lines(output, "OnLevelCompleteUI 90 "));
    }

    [Fact]
    public void MenuClearsTheLevelAndHidesTheCar()
    {
        // After menu the car is hidden, nothing of the level is left, and the camera reads (0, 30,
        // -60).
        Assert.StartsWith("car hidden camera (0.0, 30.0, -60.0) coins 0 tracks 0 environment 0 ", Play("start 1", "menu").Last());
    }

    [Fact]
    public void NewProfileUnlocksLevelOneAndALaterStartReadsItBack()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // A fresh folder starts with level 1 unlocked at 0 stars and level 2 locked at -1.
        Assert.Equal("OnProfileLoaded 0 -1" + Locked, PlayIn(folder, Level1)[0]);
        // The second run reads back the saved result at start, and "stars" prints the same profile
        // again.
        Assert.Equal(new[] { "OnProfileLoaded 3 0" + Locked, "OnProfileLoaded 3 0" + Locked }, Lines(PlayIn(folder, "stars"), "OnProfileLoaded"));
    }

    [Fact]
    public void SoundSetsTheVolumeAndIsReportedAtTheNextStart()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var status = Lines(PlayIn(folder, "sound off", "sound on", "sound off"), "car ");
        Assert.Contains(" volume 0 ", status[0]);
        Assert.Contains(" volume 1 ", status[1]);
        // The saved sound setting is the first line printed at the next start.
        Assert.Equal("OnSoundUpdateUI False", PlayIn(folder)[0]);
    }

    [Fact]
    public void MusicMutesAndUnmutesTheLevelMusic()
    {
        var status = Lines(Play("start 1", "music off", "music on"), "car ");
        Assert.EndsWith(" music muted", status[1]);
        Assert.EndsWith(" music on", status[2]);
    }

    [Fact]
    public void StarsFollowTheSecondsOverATargetThatANewStartOrARestartKeeps()
    {
        // Level 1's target is 15 seconds; the tries end 8, 7, 15, 16, 31 and 32 seconds over it.
        var commands = new List<string> { "start 1", "menu", "start 1" };
        // Each try waits, then takes the nine coins and restarts. The first number of each result
        // is whole seconds, for example 23 = 15 + 8.
        foreach (var wait in new[] { "19.5", "19", "27", "28", "43.5", "44.5" })
        {
            commands.AddRange(Coins.Prepend("wait " + wait).Append("restart"));
        }
        // The expected pairs place the star changes between 7 and 8, between 15 and 16, and
        // between 31 and 32 seconds over the target.
        var expected = new[] { "23 2", "22 3", "30 2", "31 1", "46 1", "47 0" }.Select(s => "OnLevelCompleteUI 90 " + s);
        Assert.Equal(expected, Lines(Play(commands.ToArray()), "OnLevelCompleteUI"));
    }

    [Fact]
    public void LevelWithoutLayoutsBuildsNoTrackAndMovesNoCar()
    {
        // Level 7 has no layout file, so the car rests on the terrain at y -1.5, which is the
        // slab's top at -2 plus 0.5, and the camera sits 3 above at 1.5.
        Assert.StartsWith("car (0.0, -1.5, 0.0) camera (0.0, 1.5, -8.0) coins 0 tracks 0 ", Play("start 7").Last());
    }
}
