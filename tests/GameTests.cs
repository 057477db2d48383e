/*
 * Drives the whole game through Program.Launch and the text commands given to Program.Command
 * (press, click, wait, hold, tap), then checks the resulting state on GameManager.instance, the
 * menu manager, the ad and platform classes and the save file. Because that state is static and
 * shared, the tests run one at a time and each starts with its own Launch and seed. Until advances
 * the clock frame by frame until a condition holds, so the tests can wait for events whose exact
 * time depends on the seed. The save files live in one folder for the whole run, so scores carry
 * over between tests.
 */
using System;
using System.IO;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// The game keeps static state (GameManager.instance, the progress and leaderboards): one collection, no parallelism.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
    /// <summary>
    /// The process id keeps concurrent test runs from sharing save files, while every test in one
    /// run shares them; this is why tests read the current best instead of assuming zero.
    /// </summary>
    static readonly string data = Path.Combine(Path.GetTempPath(), "cecils-revenge-tests-" + Environment.ProcessId);
    static GameManager game { get { return GameManager.instance; } }
    /// <summary>
    /// Takes the first live UIMenuManager, so it is only meaningful after Launch has built the
    /// scene.
    /// </summary>
    static UIMenuManager menus { get { return UnityEngine.Object.FindObjectsOfType<UIMenuManager>()[0]; } }
    static PlayGamesPlatform platform { get { return PlayGamesPlatform.Instance; } }

    static void Launch(int seed, bool auto = false) {
        Program.Launch(auto, seed, data);
    }

    static void Do(params string[] commands) {
        foreach (var command in commands)
            Program.Command(command);
    }

    static void Until(Func<bool> condition, float seconds = 20f) {
        // The condition is checked before each wait, so one that already holds costs no time; t
        // grows by Program.frame per pass while the command asks for a 0.0167-second wait.
        for (float t = 0f; !condition(); t += Program.frame) {
            Assert.True(t < seconds, "timed out");
            Do("wait 0.0167");
        }
    }

    static void PlayToFeast(int seed) {
        Launch(seed);
        // After the 2.1-second wait, one second of holding right carries the lion to the dentist;
        // the assert stops later steps from running on a game that never reached the feast.
        Do("press play", "wait 2.1", "hold right 1");
        Assert.True(game.player.feasting);
    }

    [Fact]
    public void LaunchLaysOutTheSceneAndWaitsAtTheMainMenu() {
        Launch(10);
        Assert.Equal(GameState.WAITING, game.gameState);
        Assert.True(menus.mainMenu.gameObject.activeInHierarchy);
        Assert.False(game.enemy.gameObject.activeSelf);
        Assert.True(game.gameCamera.transform.position.z < 0f);
        Assert.True(Advertisement.isInitialized);
        Assert.True(platform.authenticated);
        // The high score in memory must match the one read straight from the save file.
        Assert.Equal(new ObfuscatedFile(CecilsRevengeProgress.saveFileName).GetInt(CecilsRevengeProgress.highScoreKey), CecilsRevengeProgress.highScore);
    }

    [Fact]
    public void PlayShowsTheTutorialUntilAClickThenStartsTheGame() {
        Launch(11);
        Do("press play", "wait 1");
        Assert.True(menus.pregameTutorial.gameObject.activeInHierarchy);
        Assert.Equal(game.gameMusicClip, game.musicSource.clip);
        Assert.Equal(GameState.WAITING, game.gameState);
        Do("click");
        Assert.Equal(GameState.PLAYING, game.gameState);
        Assert.False(menus.pregameTutorial.gameObject.activeInHierarchy);
        Assert.True(menus.inGameHud.gameObject.activeInHierarchy);
        Assert.True(game.enemy.walking);
        Assert.True(game.lionRawr.isPlaying);
    }

    [Fact]
    public void HoldingStepsTheLionButNotBackPastTheStart() {
        Launch(3);
        Do("press play", "wait 2.1", "hold left 0.5");
        // The asserts expect the lion not to go below step 2 however long left is held, then 0.2 s
        // of right to add two steps and 0.1 s of left to take one, about one step per tenth of a
        // second.
        Assert.Equal(2, game.player.step);
        Do("hold right 0.2");
        Assert.Equal(4, game.player.step);
        Do("hold left 0.1");
        Assert.Equal(3, game.player.step);
    }

    [Fact]
    public void ReachingTheDentistKillsHimAndBitesScoreUntilSteppingBack() {
        PlayToFeast(1);
        Assert.Equal(1, game.dentistsKilled);
        Assert.True(menus.inGameHud.feastPrompt.activeInHierarchy);
        // Each tap is one bite worth one point, so five taps give 5, and the fifth bite tears off
        // the first ragdoll part.
        Do("wait 0.1", "tap right", "tap right", "tap right", "tap right", "tap right");
        Assert.Equal(5, game.playerScore);
        Assert.Equal("5", menus.inGameHud.score.text);
        Assert.Equal(1, Program.Torn());
        Do("hold left 0.1");
        Assert.False(game.player.feasting);
        Assert.False(menus.inGameHud.feastPrompt.activeInHierarchy);
        Assert.True(game.enemy.walking);
    }

    [Fact]
    public void TheCrossbowRecoilsAndArrowsFlyToTheFloor() {
        Launch(6);
        Do("press play", "wait 2.1");
        Vector3 rest = game.enemy.weapon.localPosition;
        // The weapon's rest position is taken first so the recoil shows as a smaller x and, 0.3 s
        // later, as a return to exactly that x.
        Until(() => game.enemy.weapon.localPosition.x < rest.x, 2f);
        Do("wait 0.3");
        Assert.Equal(rest.x, game.enemy.weapon.localPosition.x);
        Until(() => Program.ArrowsInFlight().Length > 0, 3f);
        // Only arrows already in flight are captured, so the check after two seconds follows those
        // same arrows down to y = -0.5.
        var arrows = Program.ArrowsInFlight();
        Do("wait 2");
        Assert.All(arrows, a => Assert.Equal(-0.5f, a.transform.position.y, 3));
    }

    [Fact]
    public void AHitEndsTheGameReportsSavesAndShowsTheGameOverPanel() {
        PlayToFeast(2);
        // Three bites give a score of 3; stepping back ends the feast so the enemy walks and
        // shoots again.
        Do("wait 0.1", "tap right", "tap right", "tap right", "hold left 0.2");
        int oldBest = CecilsRevengeProgress.highScore;
        // Cleared just before the hit so that only what this game over reports is counted.
        platform.bestScores.Clear();
        platform.achievements.Clear();
        Until(() => game.gameState == GameState.OVER);
        Assert.Equal(0.05f, Time.timeScale);
        Assert.True(ScreenFlash.instance.flash.activeSelf);
        Assert.True(game.lionHit.isPlaying && !game.musicSource.isPlaying);
        // The leaderboard should get the score only when 3 beats the best from earlier tests, as
        // the 'best only' test below also checks.
        Assert.Equal(3 > oldBest, platform.bestScores.ContainsKey(CecilsRevengeLeaderboards.leaderboardId));
        // One dentist was killed, so only the first achievement should be reported.
        Assert.Equal(new[] { CecilsRevengeLeaderboards.achievement1DentistId }, platform.achievements);
        Assert.Equal(Math.Max(3, oldBest), new ObfuscatedFile(CecilsRevengeProgress.saveFileName).GetInt(CecilsRevengeProgress.highScoreKey));
        Do("wait 1.1");
        // The 0.05 time scale of the hit is back to 1 after 1.1 s, and the game-over panel appears
        // only about two seconds later.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(menus.gameOver.gameObject.activeInHierarchy);
        Do("wait 2");
        Assert.False(game.player.playerAnimation.gameObject.activeSelf);
        Assert.Equal("3", menus.gameOver.score.text);
        Assert.Equal(Math.Max(3, oldBest).ToString(), menus.gameOver.highScore.text);
    }

    [Fact]
    public void RetryShowsAnAdAndReloadsTheGameKeepingTheBest() {
        Launch(7);
        Do("press play", "wait 2.1");
        Until(() => menus.gameOver.gameObject.activeInHierarchy);
        // Both values are read before retry so the ad count can be compared and the best shown to
        // survive the reload.
        int best = CecilsRevengeProgress.highScore, ads = Advertisement.shownCount;
        var oldGame = game;
        Do("press retry", "wait 0.2");
        Assert.Equal(ads + 1, Advertisement.shownCount);
        Assert.NotSame(oldGame, game);
        Assert.Equal(GameState.WAITING, game.gameState);
        Assert.True(menus.mainMenu.gameObject.activeInHierarchy);
        Assert.Equal(best, CecilsRevengeProgress.highScore);
    }

    [Fact]
    public void ScoresShowsTheLeaderboard() {
        Launch(12);
        var output = new StringWriter();
        var console = Console.Out;
        // The leaderboard only shows up as console output, so Console.Out is captured around the
        // press and put back before the check.
        Console.SetOut(output);
        Do("press scores");
        Console.SetOut(console);
        Assert.Contains("play games: leaderboard", output.ToString());
    }

    [Fact]
    public void CloseQuits() {
        Launch(13);
        Do("press close");
        Assert.True(Host.quit);
    }

    [Fact]
    public void AutoPlayWalksAndBitesByItself() {
        Launch(5, auto: true);
        Do("press play", "wait 3.5");
        Assert.Equal(1, game.dentistsKilled);
        Assert.True(game.playerScore > 0);
        Until(() => game.gameState == GameState.OVER, 60f);
        // Once the game is over the score must stop changing, even in auto play.
        int score = game.playerScore;
        Do("wait 1");
        Assert.Equal(score, game.playerScore);
    }

    /// <summary>
    /// A subclass gives access to the save file's inner dictionaries so a stored value can be
    /// altered behind its back.
    /// </summary>
    class TamperedFile : ObfuscatedFile {
        public TamperedFile(string name) : base(name) { }

        public void Tamper(string key) {
            // Values are stored under the hash of their key, not the key itself.
            string hash = HashUtils.GetHash(key);
            // An int has its lowest bit flipped and a string gets '!' appended; setting _dirty
            // first makes Save write the altered value.
            if (_intValues.ContainsKey(hash))
                _intValues[hash] ^= 1;
            else
                _stringValues[hash] += "!";
            _dirty = true;
            Save();
        }
    }

    [Fact]
    public void TheSaveFileKeepsEachTypeUnderHashedKeysAndRefusesATamperedValue() {
        // The save file is written under persistentDataPath, so it has to point at the test folder
        // before any file is made.
        Application.persistentDataPath = data;
        Directory.CreateDirectory(data);
        var date = new DateTime(2015, 7, 28, 12, 0, 0);
        var file = new TamperedFile("Types");
        file.SetString("name", "Cecil");
        file.SetInt("int", -42);
        file.SetLong("long", 1L << 40);
        file.SetFloat("float", 2.5f);
        file.SetUInt("uint", 4000000000U);
        file.SetBool("bool", true);
        file.SetDateTime("date", date);
        file.Save();
        var reopened = new ObfuscatedFile("Types");
        Assert.Equal("Cecil", reopened.GetString("name"));
        Assert.Equal(-42, reopened.GetInt("int"));
        Assert.Equal(1L << 40, reopened.GetLong("long"));
        Assert.Equal(2.5f, reopened.GetFloat("float"));
        Assert.Equal(4000000000U, reopened.GetUInt("uint"));
        Assert.True(reopened.GetBool("bool"));
        Assert.Equal(date, reopened.GetDateTime("date", DateTime.MinValue));
        // The file is named by the hash of its own name plus .txt, and the plain key 'name' must
        // not appear in its text.
        string saved = File.ReadAllText(Path.Combine(data, HashUtils.GetHash("Types") + ".txt"));
        Assert.DoesNotContain("name", saved);
        file.Tamper("int");
        file.Tamper("name");
        var tampered = new ObfuscatedFile("Types");
        // A value altered on disk is refused on load, so each getter returns the default it is
        // given.
        Assert.Equal(7, tampered.GetInt("int", 7));
        Assert.Equal("default", tampered.GetString("name", "default"));
    }

    [Fact]
    public void TheBestIsKeptOnlyWhenBeaten() {
        Launch(14);
        int best = CecilsRevengeProgress.highScore;
        // A lower score leaves the best as it is; a higher one is written to disk, as the fresh
        // read shows.
        CecilsRevengeProgress.FinishGame(best - 1);
        Assert.Equal(best, CecilsRevengeProgress.highScore);
        CecilsRevengeProgress.FinishGame(best + 1);
        Assert.Equal(best + 1, new ObfuscatedFile(CecilsRevengeProgress.saveFileName).GetInt(CecilsRevengeProgress.highScoreKey));
    }

    [Fact]
    public void TheLeaderboardGetsOnlyANewBestAndAchievementsAtTheirCounts() {
        Launch(15);
        int best = CecilsRevengeProgress.highScore;
        platform.bestScores.Clear();
        CecilsRevengeLeaderboards.FinishGame(best, 0);
        Assert.Empty(platform.bestScores);
        CecilsRevengeLeaderboards.FinishGame(best + 1, 0);
        Assert.Equal(best + 1, platform.bestScores[CecilsRevengeLeaderboards.leaderboardId]);
        int[] counts = { 1, 3, 5, 10, 15 };
        for (int dentists = 0; dentists <= 16; dentists++) {
            platform.achievements.Clear();
            CecilsRevengeLeaderboards.FinishGame(0, dentists);
            // For example, 4 dentists reach the counts 1 and 3, which gives two achievements; 16
            // reaches all five.
            Assert.Equal(counts.Count(c => dentists >= c), platform.achievements.Count);
        }
    }

    [Fact]
    public void ARagdollPartIsTornOffEveryFiveBitesUntilNoneIsLeft() {
        PlayToFeast(8);
        Do("wait 0.1");
        for (int bite = 1; bite <= 20; bite++) {
            Do("tap right");
            // One part per five bites, capped at three: bite 7 gives 1, bite 15 gives 3, and bite
            // 20 still gives 3.
            Assert.Equal(Math.Min(bite / 5, 3), Program.Torn());
        }
    }

    [Fact]
    public void AnArrowLandsOnceOnItsStepAndHitsOnlyWithinTheLion() {
        Launch(16);
        // A fresh copy of the prefab gives an arrow driven only by the test, not by the game.
        var arrow = UnityEngine.Object.Instantiate(UnityEngine.Object.FindObjectsOfType<ArrowManager>()[0].arrowPrefab);
        arrow.Fire(5, 1f, 5f, -10f);
        int landings = 0;
        // 120 updates leave the arrow plenty of time to land; UpdatePosition returns true only on
        // the update where it lands, which must happen exactly once and within half a step of step
        // 5.
        for (int i = 0; i < 120; i++) {
            if (arrow.UpdatePosition()) {
                landings++;
                Assert.InRange(arrow.transform.position.x - game.GetStepHorizontalPosition(5), -0.5f * game.stepDistance, 0.5f * game.stepDistance);
            }
        }
        Assert.Equal(1, landings);
        Assert.Equal(-0.5f, arrow.transform.position.y, 3);
        // Both asserts expect the lion to cover its own step and the two below it: 0 to 2 from
        // where it stands after launch, and 2 to 4 if it were at step 4.
        Assert.Equal(new[] { 0, 1, 2 }, Enumerable.Range(-1, 5).Where(game.player.Intersects));
        Assert.Equal(new[] { 2, 3, 4 }, Enumerable.Range(-1, 7).Where(s => game.player.WouldIntersect(4, s)));
    }

    [Fact]
    public void SolveQuadraticGivesTheLargerRoot() {
        // x² − 3x + 2 has roots 1 and 2, so 2 is expected.
        Assert.Equal(2f, PolynomialUtils.SolveQuadratic(1f, -3f, 2f), 4);
        // With a = −1, b = 1, c = 2 the square root is 3, (−1 + 3)/−2 = −1 and (−1 − 3)/−2 = 2, so
        // Max still picks the larger root even though the denominator is negative.
        Assert.Equal(2f, PolynomialUtils.SolveQuadratic(-1f, 1f, 2f), 4);
    }
}
