/*
 * Loads Loop Chinese chess in this process and checks start positions, move lists that wrap
 * between copies, tapping, winning by taking the general, the v3 AI, scrolling, score reporting
 * and the clock. Pieces are read from copy 0 unless a copy is named. World mirrors the scene's
 * copy layout so that Engine.Tap hits the intended grid. Setup rebuilds every copy with the same
 * pieces. The score test patches DBManager.ScoreChangeServerRpc with Harmony to record its calls.
 */
using HarmonyLib;
using UnityEngine;
using Xunit;

/// <summary>Loop Chinese chess rules, on the start's scene in this process.</summary>
[Collection("engine")]
public class LoopChineseChessTests
{
    LoopChineseChessModelManager model;
    /// <summary>
    /// Copy 0 is the copy that reads and taps use by default.
    /// </summary>
    LoopChineseChessboard Board => model.chessBoards[0];

    LoopChineseChessGameManager Load(ChessGameType type = ChessGameType.Loop_ChineseChess, TimeLimitType limit = TimeLimitType.NoLimit)
    {
        var manager = Engine.LoadGame<LoopChineseChessGameManager>(type, limit);
        model = UnityEngine.Object.FindAnyObjectByType<LoopChineseChessModelManager>();
        return manager;
    }

    ChinesePieceBase At(int x, int y, int board = 0) => model.chessBoards[board][new Vector2Int(x, y)].Piece as ChinesePieceBase;

    /// <summary>
    /// Targets are "copy:x,y" strings in string order, so a move that crosses onto another copy is
    /// distinct from the same grid on copy 0.
    /// </summary>
    string[] Moves(int x, int y) => At(x, y).GetMoveable().Select(g => $"{model.GetBoardID(g)}:{g.coord.x},{g.coord.y}").OrderBy(s => s).ToArray();

    /// <summary>
    /// Copy 1 is drawn 18 lower in z and copy 2 18 higher; for example (1, 14) on board 1 lands at
    /// z = LoopChineseBoardZ - 4.
    /// </summary>
    static Vector3 World(int x, int y, int board = 0) => new Vector3(x, 0, Games.LoopChineseBoardZ + y + (board == 1 ? -18 : board == 2 ? 18 : 0));

    void Tap(int x, int y, int board = 0) => Engine.Tap(World(x, y, board));

    /// <summary>Leaves only the given pieces on every copy.</summary>
    void Setup(params (int x, int y, string side, ChinesePieceType type)[] pieces)
    {
        foreach (var b in model.chessBoards)
        {
            foreach (ChineseChessGrid g in b.Grids)
            {
                g.ClearChess();
            }
            // Each piece is created on every copy, so all copies agree before play.
            foreach (var p in pieces)
            {
                (b[new Vector2Int(p.x, p.y)] as ChineseChessGrid).ClearAndCreateChess(p.side, p.type);
            }
        }
        Engine.Frames(1);
    }

    [Fact]
    public void StartPositionIsTheSameOnEveryCopy()
    {
        Load();
        foreach (var b in model.chessBoards)
        {
            // Each copy holds 46 pieces, with black's 将 at (4,5) and a red piece at (4,14).
            Assert.Equal(46, b.Grids.Count(g => g.Piece != null));
            Assert.Equal(ChinesePieceType.将, (b[new Vector2Int(4, 5)].Piece as ChinesePieceBase).type);
            Assert.Equal("黑方", b[new Vector2Int(4, 5)].Piece.owner.pawnName);
            Assert.Equal("红方", b[new Vector2Int(4, 14)].Piece.owner.pawnName);
            Assert.Equal(ChinesePieceType.炮, (b[new Vector2Int(1, 3)].Piece as ChinesePieceBase).type);
            Assert.Equal(ChinesePieceType.卒, (b[new Vector2Int(8, 17)].Piece as ChinesePieceBase).type);
        }
    }

    [Fact]
    public void EachPieceMovesByItsRuleFromTheStartPosition()
    {
        Load();
        Assert.Equal(new[] { "0:0,3", "0:0,4", "0:0,6", "0:0,7" }, Moves(0, 5));
        Assert.Equal(new[] { "0:0,3", "0:0,7", "0:2,3", "0:2,7" }, Moves(1, 5));
        Assert.Equal(new[] { "0:0,3", "0:0,7", "0:4,3", "0:4,7" }, Moves(2, 5));
        Assert.Equal(new[] { "0:4,4", "0:4,6" }, Moves(3, 5));
        Assert.Equal(new[] { "0:4,4", "0:4,6" }, Moves(4, 5));
        Assert.Equal(new[] { "0:4,9" }, Moves(4, 8));
        Assert.Equal(new[] { "0:4,10" }, Moves(4, 11));
        var pao = Moves(1, 7);
        // The piece at (1,7) has 12 targets, among them (1,14), but neither (1,12) nor (8,7) along
        // its row.
        Assert.Equal(12, pao.Length);
        Assert.Contains("0:1,14", pao);
        Assert.DoesNotContain("0:1,12", pao);
        Assert.DoesNotContain("0:8,7", pao);
        // The cannon at (1,3) runs down its file past row 0 onto copy 1, reaching (1,17) and, over
        // a screen, the red piece at (1,14); along row 3 it reaches x 0 and 2 to 6.
        Assert.Equal(new[] { "0:1,0", "0:1,1", "0:1,2", "0:1,4", "0:2,3", "0:3,3", "0:4,3", "0:5,3", "0:6,3", "0:0,3", "1:1,14", "1:1,17" }.OrderBy(s => s), Moves(1, 3));
    }

    [Fact]
    public void TappingSelectsMovesAndCapturesAcrossTheWrap()
    {
        var manager = Load();
        Tap(1, 3);
        // The first tap only selects the grid.
        Assert.Same(Board[new Vector2Int(1, 3)], model.currentSelected);
        // Capturing on copy 1's grid moves the piece on every copy: (1,14) holds black's 炮 and
        // (1,3) is empty everywhere.
        Tap(1, 14, 1);
        foreach (var b in model.chessBoards)
        {
            var piece = b[new Vector2Int(1, 14)].Piece as ChinesePieceBase;
            Assert.Equal((ChinesePieceType.炮, "黑方"), (piece.type, piece.owner.pawnName));
            Assert.Null(b[new Vector2Int(1, 3)].Piece);
        }
        Assert.Equal("红方", Engine.TextAt("Canvas/txt_current"));
        Tap(0, 14);
        Tap(0, 13);
        // Copy 2 shows red's 车 moved to (0,13).
        Assert.Equal(ChinesePieceType.车, At(0, 13, 2).type);
        // With black to move, tapping red's rook and then an empty grid moves nothing.
        Tap(0, 13);
        Tap(0, 12);
        Assert.Equal("黑方", Engine.TextAt("Canvas/txt_current"));
        Assert.Null(Board[new Vector2Int(0, 12)].Piece);
    }

    [Fact]
    public void TakingTheGeneralWins()
    {
        Load();
        Setup((4, 5, "黑方", ChinesePieceType.将), (4, 7, "黑方", ChinesePieceType.卒), (3, 14, "红方", ChinesePieceType.将), (3, 13, "黑方", ChinesePieceType.车));
        Tap(3, 13);
        Tap(3, 14);
        Assert.Equal("您胜利了！", Engine.TextAt("Canvas/panel_over/txt_result"));
    }

    /// <summary>Each red cannon can take a black rook over a black advisor. The rook at (1, 16) is guarded by the
    /// rook at (1, 1), whose file runs down through row 0 onto the next copy, so the guard is seen only if the
    /// AI's trial capture is made on every copy; the rook at (7, 7) is not guarded. The AI plays red, as the game
    /// makes it for a player on black.</summary>
    [Fact]
    public void TheAITakesTheUnguardedRookAndItsSearchLeavesEveryCopyAsItWas()
    {
        var manager = Load();
        Setup((3, 4, "黑方", ChinesePieceType.将), (5, 13, "红方", ChinesePieceType.将),
            (1, 1, "黑方", ChinesePieceType.车), (1, 10, "黑方", ChinesePieceType.士), (1, 16, "黑方", ChinesePieceType.车),
            (2, 16, "黑方", ChinesePieceType.士), (3, 16, "红方", ChinesePieceType.炮),
            (5, 7, "红方", ChinesePieceType.炮), (6, 7, "黑方", ChinesePieceType.士), (7, 7, "黑方", ChinesePieceType.车));
        // Records each grid's piece and whether that piece points back to the grid, so the AI's
        // search has to undo its trial moves fully, back-links included, on every copy.
        List<(PieceBase, bool)> Pieces() => model.chessBoards.SelectMany(b => b.Grids).Select(g => (g.Piece, g.Piece != null && g.Piece.ParentGrid == g)).ToList();
        var before = Pieces();
        // The AI plays red: the cannon at (5,7) jumps the 士 at (6,7) onto the unguarded 车 at
        // (7,7).
        new LoopChineseChessAI_v3(model, manager.allPawns.Single(p => p.pawnName == "红方")).AIBestMove(out var from, out var to);
        Assert.Equal((new Vector2Int(5, 7), new Vector2Int(7, 7)), (from.coord, to.coord));
        Assert.Equal(before, Pieces());
    }

    /// <summary>Red's rook is attacked by a black rook that another black rook guards. Taking the attacker is an even
    /// trade onto an attacked square, which the AI makes because the target attacks its hanging rook; the horse's safe
    /// capture of a cannon gains less.</summary>
    [Fact]
    public void TheAITakesThePieceThatAttacksItsHangingRook()
    {
        var manager = Load();
        Setup((3, 4, "黑方", ChinesePieceType.将), (5, 13, "红方", ChinesePieceType.将), (0, 9, "红方", ChinesePieceType.车),
            (2, 9, "黑方", ChinesePieceType.车), (8, 9, "黑方", ChinesePieceType.车), (6, 14, "红方", ChinesePieceType.马), (7, 16, "黑方", ChinesePieceType.炮));
        // (0,9) takes (2,9) along row 9 past the empty (1,9), and the black rook at (8,9) can then
        // retake along the open row.
        new LoopChineseChessAI_v3(model, manager.allPawns.Single(p => p.pawnName == "红方")).AIBestMove(out var from, out var to);
        Assert.Equal((new Vector2Int(0, 9), new Vector2Int(2, 9)), (from.coord, to.coord));
    }

    /// <summary>Held down, the up button moves the copies toward -z, and one that passes z -22 goes round at once to the
    /// far end.</summary>
    [Fact]
    public void HoldingTheScrollButtonWrapsTheCopiesRoundAtZMinus22()
    {
        Load();
        // A high speed lets copies cross the wrap point within the hold.
        model.scrollSpeed = 100;
        var (lowest, middle) = Engine.HoldScrollUp(UnityEngine.Object.FindAnyObjectByType<LoopChineseChessGameUI>().e_up, model.chessboardTrans);
        // No copy may stay below -22: a copy that passes it must already have been moved to the
        // far end.
        Assert.InRange(lowest, -22f, 0f);
        Assert.InRange(middle, 14f, 32f);
    }

    static readonly List<object[]> scoreChanges = new();

    /// <summary>
    /// Harmony fills __args with the patched call's arguments in order, and each call is kept for
    /// the asserts.
    /// </summary>
    static void RecordScoreChange(object[] __args) => scoreChanges.Add(__args);

    [Fact]
    public void AWinOverTheAICountsALossForTheAIAccount()
    {
        Load();
        // The room is marked as played against the AI, which the second expected score call
        // depends on.
        ChessRoomManager.Instance.myRoom = new RoomInfo(new RoomUnique { type = ChessGameType.Loop_ChineseChess }, 2, 0, ai: true);
        User.localUser = new User { UserName = "score125" };
        Setup((4, 5, "黑方", ChinesePieceType.将), (4, 7, "黑方", ChinesePieceType.卒), (3, 14, "红方", ChinesePieceType.将), (3, 13, "黑方", ChinesePieceType.车));
        // The patch covers only the two taps and is removed in finally, so a failing tap still
        // leaves DBManager unpatched for other tests.
        var harmony = new Harmony(nameof(AWinOverTheAICountsALossForTheAIAccount));
        harmony.Patch(AccessTools.Method(typeof(DBManager), nameof(DBManager.ScoreChangeServerRpc)), new HarmonyMethod(typeof(LoopChineseChessTests), nameof(RecordScoreChange)) { priority = Priority.First });
        try
        {
            Tap(3, 13);
            Tap(3, 14);
        }
        finally
        {
            harmony.UnpatchAll(harmony.Id);
        }
        // The first call gives the local account +1 with a 1 in the following counter. The second
        // gives the AI account, named "", -1 with its 1 one counter further on.
        Assert.Equal(new object[] { "score125", (int)ChessGameType.Loop_ChineseChess, 1, 1, 0, 0, default(Unity.Netcode.RpcParams) }, scoreChanges[0]);
        Assert.Equal(new object[] { "", (int)ChessGameType.Loop_ChineseChess, -1, 0, 1, 0, default(Unity.Netcode.RpcParams) }, scoreChanges[1]);
    }

    [Fact]
    public void RunningOutOfTimeLoses()
    {
        var manager = Load(limit: TimeLimitType.t_3min_30s);
        // Zero time this turn and a sliver of total time let the first side's clock run out within
        // a few frames.
        manager.allPawns[0].timeThisTurn = 0;
        manager.allPawns[0].timeTotal = 0.001f;
        // Polls up to 50 frames, 5 ms apart, until the game-over text appears.
        for (int i = 0; i < 50 && Engine.TextAt("Canvas/panel_over/txt_result") == null; i++)
        {
            System.Threading.Thread.Sleep(5);
            Engine.Frames(1);
        }
        Assert.Equal("您失败了", Engine.TextAt("Canvas/panel_over/txt_result"));
    }

    [Fact]
    public void MaCheExStartsWithTheExtraHorses()
    {
        Load(ChessGameType.Loop_ChineseChess_MaChe_Ex);
        foreach (var (x, y) in new[] { (0, 4), (0, 6), (8, 4), (8, 6), (0, 13), (0, 15), (8, 13), (8, 15) })
        {
            Assert.Equal(ChinesePieceType.马, At(x, y).type);
        }
        Assert.Equal(ChinesePieceType.炮, At(1, 5).type);
        // The extra horse at (0,4) has just two targets, (1,2) and (2,3).
        Assert.Equal(new[] { "0:1,2", "0:2,3" }, Moves(0, 4));
    }
}
