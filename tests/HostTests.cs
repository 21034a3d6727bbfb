/*
 * Checks the game end to end by running Host.dll as a separate dotnet process against a temporary
 * data folder. Data and Board write a PlayerData file into that folder through an in-process
 * PlayerDataManager before the host starts, and Data reads it back afterwards. Run sends commands
 * on standard input and splits what the host prints into one piece per command, and Grid pulls the
 * object lines out of a level screen. Several runs in one test share the folder, so progress saved
 * by one run is what the next starts from.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The game run as a user runs it: the host in its own process and data folder, commands on
// standard input, assertions on what it prints. A known board is a saved run written first.
public class HostTests
{
    /// <summary>
    /// The swipe the tests use to shoot. In a game it ends the turn, so the screen after it shows
    /// the next level.
    /// </summary>
    const string Up = "swipe 540 900 540 700";
    /// <summary>
    /// A field, so each test instance gets its own folder, shared by Data and every Run of that
    /// test.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("brick-host").FullName;

    /// <summary>
    /// Resets the in-process engine, then points the data path at the folder. The manager it makes
    /// therefore loads the file the host wrote last, and property sets on the returned data write
    /// back to it.
    /// </summary>
    PlayerData Data()
    {
        Engine.Reset();
        Application.persistentDataPath = dir;
        return new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>().Data;
    }

    /// <summary>
    /// Writes a saved run with strengths 1 to 3, the player at y -3.54 and each object at its given
    /// place; play then continues from it.
    /// </summary>
    void Board(int level, int balls, float playerX, params (CellType type, int amount, float x, float y)[] objects) =>
        Data().SavedState = new SavedState(objects.Select(o => new SavedObject(o.type, o.amount, new Vector3(o.x, o.y, 0))).ToList(),
                                           level, 1, 3, balls, new Vector3(playerX, -3.54f, 0));

    // Each command goes in once the screen of the one before is printed; one marked ! goes in
    // while the one before still runs; "sleep" lets a second pass with no command. Returns what
    // the start and each command printed.
    string[] Run(params string[] commands)
    {
        // Standard error is redirected and read into nothing below, so a full error pipe cannot
        // stall the host.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        start.ArgumentList.Add(dir);
        using var host = Process.Start(start);
        var lines = new BlockingCollection<string>();
        // A null line marks the end of output. Completing the collection lets Next return false at
        // once instead of waiting out its timeout.
        host.OutputDataReceived += (_, e) => { if (e.Data == null) lines.CompleteAdding(); else lines.Add(e.Data); };
        host.ErrorDataReceived += (_, _) => { };
        host.BeginOutputReadLine();
        host.BeginErrorReadLine();
        var output = new List<string>();
        // Screens still owed: one for the start, plus one per command sent.
        int printsDue = 1;
        bool Next()
        {
            // Waits up to 60 s for a line; an empty line closes one printed screen.
            if (!lines.TryTake(out var line, 60000)) return false;
            output.Add(line);
            if (line == "") printsDue--;
            return true;
        }
        string previous = null;
        foreach (var command in commands)
        {
            bool whileRunning = command.StartsWith("!");
            // A normal command waits until every owed screen is printed. One marked ! waits only
            // until the host has echoed the previous command as "> command", so it arrives while
            // that one still runs.
            while ((whileRunning ? !output.Contains("> " + previous) : printsDue > 0) && Next()) { }
            // sleep writes nothing and owes no screen, so it adds no piece to the result.
            if (command == "sleep")
            {
                Thread.Sleep(1000);
                continue;
            }
            previous = command.TrimStart('!');
            host.StandardInput.WriteLine(previous);
            printsDue++;
        }
        // Closing input lets the host finish. The rest of its output is drained, and the host is
        // killed if it has not ended within 60 s.
        host.StandardInput.Close();
        while (Next()) { }
        if (!host.WaitForExit(60000)) host.Kill();
        // Splitting on each echoed "> " gives the start's output first, then one piece per
        // command, each starting with the command text. For example, play, Up, !land, !esc, sleep,
        // wait 1, sleep, wait 1, drag gives pieces 0 to 7, with the drag at 7.
        return string.Join("\n", output).Split("\n> ");
    }

    /// <summary>
    /// Object lines such as "Square 5 (-2.09, 1.24)" follow the player line; blank lines are
    /// dropped.
    /// </summary>
    static string[] Grid(string screen) => screen.Split('\n').SkipWhile(l => !l.StartsWith("player")).Skip(1).Where(l => l != "").ToArray();

    [Fact]
    public void StartShowsTheMainMenuWithTheSavedCoinsAndTheBanner()
    {
        Data().Coins = 40;
        Assert.Contains("[MainMenuScreen]\nCoins: 40\nbanner\n", Run()[0]);
    }

    [Fact]
    public void PlayStartsANewGameWithTheFirstRowMovedIn()
    {
        var game = Run("play")[1];
        Assert.Contains("[LevelScreen]\nCoins: 0\nBest: 0\nLevel: 1\nSpeed: x1\nplayer x 0.00 balls 1\n", game);
        Assert.DoesNotContain("\nbanner", game);
        Assert.NotEmpty(Grid(game));
        // A new game's row is placed at y 2.91.
        Assert.All(Grid(game), o => Assert.EndsWith(", 2.91)", o));
    }

    [Fact]
    public void DraggingAimsWhiteInsideTheAnglesGreyOutsideAndNotDownwards()
    {
        Board(1, 1, 0, (CellType.Square, 5, 0, 1.5f));
        // Pieces 2 to 6 are the five inputs. The straight drag gives a white aim along x 0 and the
        // sideways one a grey half-alpha aim. The drag the other way (4) and the one starting at y
        // 100 (6) give none; piece 5 is not checked.
        var s = Run("play", "drag 540 900 540 700", "drag 540 900 340 890", "drag 540 900 540 1100", "swipe 540 1000 540 1010", "drag 540 100 540 50");
        Assert.Contains("aim RGBA(1.000, 1.000, 1.000, 1.000): (0.00, -3.04) (0.00, -0.11) (0.00, -2.62)", s[2]);
        Assert.Contains("aim RGBA(0.500, 0.500, 0.500, 0.500): ", s[3]);
        Assert.DoesNotContain("aim", s[4]);
        Assert.DoesNotContain("aim", s[6]);
    }

    [Fact]
    public void ShotBallsBreakBricksAndTakeBonuses()
    {
        // The shot up the middle takes the coin and bonus ball and breaks the strength-1 square.
        // The side square moves down one row, from 2.08 to 1.24, the ball count rises to 2, and
        // the coin shows on the menu as Coins: 1.
        Board(1, 1, 0, (CellType.Bonus_Coin, 1, 0, -1.5f), (CellType.Bonus_Circle, 1, 0, -0.5f), (CellType.Square, 1, 0, 1.5f), (CellType.Square, 3, -2.09f, 2.08f));
        var s = Run("play", Up, "menu", "play");
        Assert.Contains("Square 1 (0.00, 1.50)", s[1]);
        Assert.Contains("Level: 2", s[2]);
        Assert.Contains("player x 0.00 balls 2", s[2]);
        Assert.Contains("Square 3 (-2.09, 1.24)", s[2]);
        Assert.DoesNotContain("(0.00, ", s[2]);
        Assert.Contains("Coins: 1", s[4]);
    }

    [Fact]
    public void TheNextTurnMovesThePlayerAndTheRowsAndSaves()
    {
        Board(1, 1, 0, (CellType.Square, 9, -2.09f, 2.08f));
        var turn = Run("play", "swipe 540 900 440 700")[2];
        Assert.Contains("Level: 2", turn);
        float x = float.Parse(turn.Split("player x ")[1].Split(' ')[0]);
        // After an angled shot, the player moves to a non-zero x within ±2.28.
        Assert.True(x != 0 && Math.Abs(x) <= 2.28f, turn);
        // A single digit: the square started at 9 and has moved one row down.
        Assert.Matches(@"Square \d \(-2.09, 1.24\)", turn);
        // Every object except the moved square is in the new row at y 2.91.
        Assert.Equal(Grid(turn).Length - 1, Grid(turn).Count(o => o.EndsWith(", 2.91)")));
        // Data reads the folder after the host has exited, so the saved level must already be 2.
        Assert.Equal(2, Data().SavedState.level);
    }

    [Fact]
    public void ABrickAtTheLossLineEndsTheRunAndRaisesTheBest()
    {
        Data().Highscore = 10;
        // At level 11 the square at y -2.1 moves one row, 0.84, to about -2.94. That ends the run
        // at level 12, above the best of 10, and the next play starts at level 1 with Best 12.
        Board(11, 1, 0, (CellType.Square, 50, -2.09f, -2.1f));
        var s = Run("play", Up, "play");
        Assert.Contains("[GameOverScreen]\nLevel: 12\nBest: 10\nNewRecord: New record!\nbanner\n", s[2]);
        Assert.Contains("Best: 12\nLevel: 1\n", s[3]);
    }

    [Theory]
    [InlineData(CellType.Square, -1.27f, "[LevelScreen]", "Square 50 (-2.09, -2.11)")]
    [InlineData(CellType.Bonus_Coin, -2.1f, "[LevelScreen]", "player x")]
    [InlineData(CellType.Triangle_90, -2.1f, "[GameOverScreen]", "NewRecord")]
    public void OnlyABrickReachingTheLossLineEndsTheRun(CellType type, float y, string screen, string shown)
    {
        // A square at -1.27 only reaches -2.11 and play goes on. A coin at the line does not end
        // the run, but a triangle brick does, and nothing is shown at -2.94 in any case.
        Board(2, 1, 0, (type, 50, -2.09f, y));
        var turn = Run("play", Up)[2];
        Assert.Contains(screen, turn);
        Assert.Contains(shown, turn);
        Assert.DoesNotContain("(-2.09, -2.94)", turn);
    }

    [Theory]
    [InlineData(5, 2, 5)]
    [InlineData(6, 1, 3)]
    [InlineData(2, 1, 3)]
    public void BrickStrengthRisesEveryFewRowsAfterTheFirstOnes(int level, int min, int max)
    {
        // The saved minimum and maximum are read back after the turn. New-row bricks must lie from
        // min to max - 1, with bonus balls, coins and switches filtered out.
        Board(level, 1, 0, (CellType.Square, 50, -2.09f, 0));
        var turn = Run("play", Up)[2];
        var saved = Data().SavedState;
        Assert.Equal((level + 1, min, max), (saved.level, saved.minCellStrength, saved.maxCellStrength));
        var strengths = Grid(turn).Where(o => o.EndsWith(", 2.91)") && !o.StartsWith("BonusBall") && !o.StartsWith("Coin") && !o.StartsWith("Switch"));
        Assert.All(strengths, o => Assert.InRange(int.Parse(o.Split(' ')[1]), min, max - 1));
    }

    [Fact]
    public void PauseStopsTimeShowsThePanelAndBannerAndLocksInput()
    {
        // The pieces are 1 play, 2 esc, 3 drag, 4 resume, 5 drag, 6 esc, 7 menu and 8 play. A drag
        // while paused gives no aim, and going to the menu and back leaves the game unpaused at
        // x1.
        var s = Run("play", "esc", "drag 540 900 540 700", "resume", "drag 540 900 540 700", "esc", "menu", "play");
        Assert.Contains("Speed: x0\nPaused: Paused\nbanner\n", s[2]);
        Assert.DoesNotContain("aim", s[3]);
        Assert.Contains("Speed: x1\nplayer", s[4]);
        Assert.Contains("aim", s[5]);
        Assert.Contains("Speed: x1\n", s[8]);
        Assert.DoesNotContain("Paused", s[8]);

        // Pause is sent while the balls fly. After two one-second waits, piece 7, the drag, still
        // sees the paused screen and no aim.
        var waiting = Run("play", Up, "!land", "!esc", "sleep", "wait 1", "sleep", "wait 1", "drag 540 900 540 700")[7];
        Assert.Contains("Speed: x0\nPaused: Paused\n", waiting);
        Assert.DoesNotContain("aim", waiting);
    }

    [Fact]
    public void ForwardDoublesTheSpeedUntilPressedAgainOrTheTurnEnds()
    {
        var s = Run("play", "forward", "forward", "forward", Up);
        // Each forward toggles between x2 and x1, and the shot's screen, with the turn over, is
        // back at x1.
        Assert.Equal(new[] { "x2", "x1", "x2", "x1" }, s.Skip(2).Select(o => o.Split("Speed: ")[1].Split('\n')[0]));
        Assert.Contains("Level: 2", s[5]);
    }

    [Fact]
    public void LandBringsEveryFlyingBallDownAndEndsTheTurn()
    {
        Board(1, 10, 0, (CellType.Square, 50, -2.09f, 2.08f));
        // !land arrives while the shot of ten balls runs. The shot's screen still reads level 1,
        // and land's screen reads level 2 with all 10 balls back.
        var s = Run("play", Up, "!land");
        Assert.Contains("Level: 1", s[2]);
        Assert.Contains("Level: 2", s[3]);
        Assert.Contains("balls 10", s[3]);
    }

    [Fact]
    public void MenuEmptiesTheFieldAndKeepsTheSavedRun()
    {
        Board(3, 2, 0, (CellType.Square, 5, -2.09f, 2.08f), (CellType.Bonus_Coin, 1, 0, -1.5f));
        // The coin picked up is kept on the menu and the field is empty there. Play then continues
        // at level 4 with the square one row down.
        var s = Run("play", Up, "menu", "play");
        Assert.Contains("[MainMenuScreen]\nCoins: 1\n", s[3]);
        Assert.DoesNotContain("player", s[3]);
        Assert.Contains("Level: 4", s[4]);
        Assert.Contains("Square 5 (-2.09, 1.24)", s[4]);

        // Menu is sent while land still runs. After a sleep, the level shown by play in piece 5
        // must start with the same digit as the first game's.
        var again = Run("play", Up, "!land", "!menu", "sleep", "play");
        Assert.Equal(again[1].Split("Level: ")[1][0], again[5].Split("Level: ")[1][0]);
    }

    [Fact]
    public void ExitOnTheLevelScreenEndsTheRun()
    {
        var s = Run("play", "exit", "play");
        Assert.Contains("[GameOverScreen]\nLevel: 1\nBest: 0\nNewRecord: New record!\nbanner\n", s[2]);
        Assert.Contains("Best: 1\nLevel: 1", s[3]);
    }

    [Fact]
    public void ExitOnTheMainMenuEndsTheProgram()
    {
        var s = Run("exit");
        // On the main menu, exit prints nothing after its echo, so the last piece is just the
        // command.
        Assert.Equal("exit", s[1]);
    }

    [Fact]
    public void PlayContinuesTheSavedRunAlsoAfterARestart()
    {
        Board(4, 3, 1, (CellType.Square, 7, -2.09f, 2.08f), (CellType.Bonus_Circle, 2, 0.42f, 1.24f), (CellType.Bonus_Coin, 1, 1.26f, 1.24f), (CellType.Switch_Direction, 0, 2.09f, 2.08f));
        var s = Run("play", Up);
        // The saved run is shown as written, with object lines in saved order.
        Assert.Contains("Level: 4\nSpeed: x1\nplayer x 1.00 balls 3\nSquare 7 (-2.09, 2.08)\nBonusBall +2 (0.42, 1.24)\nCoin +1 (1.26, 1.24)\nSwitchDirection (2.09, 2.08)\n", s[1]);
        // A second host process on the same folder continues from the level screen the first one
        // left.
        var again = Run("play")[1];
        Assert.Equal(s[2].Split("Level: ")[1], again.Split("Level: ")[1]);
    }

    [Fact]
    public void RestartDropsTheSavedRunForANewGame()
    {
        Board(5, 2, 0, (CellType.Square, 7, -2.09f, 2.08f));
        // restart from the menu starts level 1 with one ball and empties the saved grid.
        var game = Run("restart")[1];
        Assert.Contains("Level: 1\nSpeed: x1\nplayer x 0.00 balls 1\n", game);
        Assert.DoesNotContain("Square 7", game);
        Assert.Empty(Data().SavedState.gridObjects);
    }

    [Fact]
    public void ProgressIsKeptForTheNextStart()
    {
        Run("video");
        // A video pays 25 coins, and the file kept in the folder carries them to the next start.
        Assert.Contains("Coins: 25", Run()[0]);
        Assert.True(File.Exists(Path.Combine(dir, "PlayerData.dat")));
    }

    [Fact]
    public void RewardedVideosPayUntilTheCooldown()
    {
        var s = Run("video", "video", "video", "video");
        // Three videos pay 25 each; the fourth is not ready and leaves coins at 75.
        Assert.Equal(new[] { "25", "50", "75", "75" }, s.Skip(1).Select(o => o.Split("Coins: ")[1].Split('\n')[0]));
        Assert.Contains("not ready", s[4]);
    }

    [Fact]
    public void BannerHidesAfterAFewOpeningsAndStaysHidden()
    {
        // Openings fill pieces 1 to 3: the banner still shows after the second and is gone after
        // the third. It stays off on the game-over screen and on a fresh start, so the hidden
        // state is saved.
        var s = Run("banner", "banner", "banner", "play", "exit");
        Assert.Contains("\nbanner\n", s[2]);
        Assert.DoesNotContain("\nbanner\n", s[3]);
        Assert.Contains("[GameOverScreen]", s[5]);
        Assert.DoesNotContain("\nbanner\n", s[5]);
        Assert.DoesNotContain("\nbanner\n", Run()[0]);
    }
}
