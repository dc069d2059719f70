/*
 * Loads Loop chess or four-seat vertical chess in the engine in this process and checks moves,
 * captures, castling, en passant, promotion, check warnings, the AI, scrolling and remote
 * messages. Tests tap world positions and then read board grids and UI text. Each loader sets one
 * model field and clears the other, and Tap, Setup and the readers choose the game by whether loop
 * is set. Setup puts pieces straight onto grids without playing moves. Receive feeds a message
 * through the handler used for remote play.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using T = InternationalChessPieceType;

/// <summary>Loop chess and four-seat vertical chess rules, on the start's scenes in this process.</summary>
[Collection("engine")]
public class InternationalChessTests
{
    const string Current = "Canvas/txt_current";
    const string Result = "Canvas/panel_over/txt_result";
    Loop_InternationalChessModelManager loop;
    Vertical_4P_InternationalChessModelManager v4p;

    void LoadLoop()
    {
        // Tap and Setup treat a non-null loop as Loop chess, so the other model field is cleared
        // here.
        v4p = null;
        Engine.LoadGame<Loop_InternationalChessGameManager>(ChessGameType.Loop_InternationalChess);
        loop = UnityEngine.Object.FindAnyObjectByType<Loop_InternationalChessModelManager>();
    }

    /// <summary>Vertical chess in single mode, switched to its 2D view (which also allows moving).</summary>
    void LoadV4P()
    {
        loop = null;
        Engine.LoadGame<Vertical_4P_InternationalChessGameManager>(ChessGameType.Vertical_4P_InternationalChess);
        v4p = UnityEngine.Object.FindAnyObjectByType<Vertical_4P_InternationalChessModelManager>();
        // The taps below aim at grid positions in the 2D view, which is what World.V4P computes.
        Click("Canvas/btn_3d");
    }

    static void Click(string path)
    {
        // A button whose Text reads null counts as hidden, and the test fails here instead of
        // invoking a button the player could not press.
        Assert.True(Engine.TextAt(path + "/Text") != null, path + " is hidden");
        // path[7..] drops the leading "Canvas/" (7 characters), because Find searches below the
        // Canvas root.
        SceneRegistry.Roots().First(r => r.name == "Canvas").transform.Find(path[7..]).GetComponent<Button>().onClick.Invoke();
        Engine.Frames(1);
    }

    /// <summary>Taps grids one after another: board 0..2 of Loop chess, or board 0/1 of vertical chess.</summary>
    void Tap(params (int b, int x, int y)[] grids)
    {
        foreach (var (b, x, y) in grids)
        {
            // The board index means a Loop copy when loop is set, otherwise a vertical board.
            Engine.Tap(loop != null ? World.Loop(b, x, y) : World.V4P(b, x, y));
        }
    }

    InternationalChessPieceBase At(Chessboard2DBase board, int x, int y) => board[new Vector2Int(x, y)].Piece as InternationalChessPieceBase;

    /// <summary>
    /// Builds a piece name from owner plus type, such as "白方王", or "-" for an empty grid, so
    /// assertions compare plain strings.
    /// </summary>
    static string Of(InternationalChessPieceBase p) => p == null ? "-" : p.owner.pawnName + p.type;

    /// <summary>What every Loop copy holds at the grid: the same on all of them.</summary>
    string Loop(int x, int y)
    {
        // Every copy must hold the same piece: Distinct leaves one entry when they agree, and
        // Assert.Single fails otherwise.
        var seen = loop.chessBoards.Select(b => Of(At(b, x, y))).Distinct().ToList();
        Assert.Single(seen);
        return seen[0];
    }

    string V4P(int b, int x, int y) => Of(At(v4p.boards[b], x, y));

    /// <summary>Leaves only the given pieces (on every Loop copy, or on the given vertical board); pawns have moved once.</summary>
    void Setup(params (int b, int x, int y, string side, T type)[] pieces)
    {
        var boards = loop != null ? loop.chessBoards : (Chessboard2DBase[])v4p.boards;
        // All boards are emptied first, so only the listed pieces remain.
        foreach (var board in boards)
        {
            foreach (InternationalChessGrid g in board.Grids)
            {
                g.ClearChess();
            }
        }
        foreach (var (b, x, y, side, type) in pieces)
        {
            // Loop copies must match, so each piece goes on all of them; in vertical chess it goes
            // only on board b.
            foreach (var board in loop != null ? boards : new[] { boards[b] })
            {
                var g = board[new Vector2Int(x, y)] as InternationalChessGrid;
                g.ClearAndCreateChess(side, type);
                // OnGameStart is called on the newly created piece before any move is asked of it.
                g.Piece.OnGameStart();
                if (g.Piece is InternationalChessPiece_Bing bing)
                {
                    // A stepCount of 1 marks the pawn as already moved, so it gets no two-square
                    // first step. On Loop, white pawns advance toward lower y (-1) and black
                    // toward higher y (+1); vertical pawns keep the direction they were created
                    // with.
                    bing.stepCount = 1;
                    bing.forwardDir = loop == null ? bing.forwardDir : side == "白方" ? -1 : 1;
                }
            }
        }
        Engine.Frames(1);
    }

    static void Receive(ChessGameType type, string message, params object[] args)
    {
        // Incoming messages are applied only while offlineMode is false, and it is set back to
        // true afterwards. The args are packed into a NetworkParas string and parsed again, as a
        // message from the network would be.
        GameManagerBase.offlineMode = false;
        ChessMessageManager.OnMessageReceived.Invoke(type, message, new NetworkParas(new NetworkParas(args).GetStr()));
        GameManagerBase.offlineMode = true;
    }

    [Fact]
    public void LoopStartsWithWhiteToMoveAndIdenticalCopies()
    {
        LoadLoop();
        Assert.Equal("白方", Engine.TextAt(Current));
        Assert.Equal("白方", Engine.TextAt("Canvas/txt_myChess"));
        foreach (var b in loop.chessBoards)
        {
            Assert.Equal(48, b.Grids.Count(g => g.Piece != null));
        }
        Assert.Equal("黑方王", Loop(4, 3));
        Assert.Equal("白方后", Loop(3, 10));
        Assert.Equal("白方马", Loop(1, 10));
        Assert.Equal("黑方兵", Loop(0, 2));
        // The pawn at y 9 steps toward lower y and the one at y 11 toward higher y, each with a
        // two-square first move.
        Assert.Equal(new[] { "3,7", "3,8" }, Moves(At(loop.board, 3, 9)));
        Assert.Equal(new[] { "3,12", "3,13" }, Moves(At(loop.board, 3, 11)));
        Assert.Equal(new[] { "0,0", "0,1" }, Moves(At(loop.board, 0, 2)));
        Assert.Equal(new[] { "0,12", "0,8", "2,12", "2,8" }, Moves(At(loop.board, 1, 10)));
    }

    /// <summary>
    /// Targets are "x,y" strings in string order, so "0,12" sorts before "0,8".
    /// </summary>
    static string[] Moves(InternationalChessPieceBase p) => p.GetMoveable().Select(g => $"{g.coord.x},{g.coord.y}").OrderBy(s => s).ToArray();

    [Fact]
    public void LoopCastlingSwapsKingAndRookAndEnPassantTakesThePawnOnEveryCopy()
    {
        LoadLoop();
        // With (5,10) and (6,10) still occupied, the king-then-rook taps change nothing and white
        // stays to move.
        Tap((0, 4, 10), (0, 7, 10));
        Assert.Equal(("白方王", "白方车", "白方"), (Loop(4, 10), Loop(7, 10), Engine.TextAt(Current)));
        foreach (var b in loop.chessBoards)
        {
            (b[new Vector2Int(5, 10)] as InternationalChessGrid).ClearChess();
            (b[new Vector2Int(6, 10)] as InternationalChessGrid).ClearChess();
        }
        // Once the grids between are emptied on every copy, the same taps swap king and rook and
        // pass the turn.
        Tap((0, 4, 10), (0, 7, 10));
        Assert.Equal(("白方车", "白方王"), (Loop(4, 10), Loop(7, 10)));
        Assert.Equal("黑方", Engine.TextAt(Current));

        // Five moves starting with black: (0,4)-(0,5), (4,9)-(4,7), (0,5)-(0,6), (4,7)-(4,6), then
        // black's pawn jumps (3,4)-(3,6) next to white's. White's diagonal step to (3,5) then
        // takes it en passant.
        Tap((0, 0, 4), (0, 0, 5), (0, 4, 9), (0, 4, 7), (0, 0, 5), (0, 0, 6), (0, 4, 7), (0, 4, 6), (0, 3, 4), (0, 3, 6));
        Tap((0, 4, 6), (0, 3, 5));
        Assert.Equal(("-", "-", "白方兵"), (Loop(4, 6), Loop(3, 6), Loop(3, 5)));
        Assert.Equal("黑方", Engine.TextAt(Current));
    }

    [Fact]
    public void LoopPromotionWaitsForThePanelAndTakingTheKingEndsTheGame()
    {
        LoadLoop();
        Setup((0, 0, 4, "白方", T.兵), (0, 4, 3, "黑方", T.王), (0, 4, 10, "白方", T.王), (0, 7, 5, "黑方", T.车));
        // The pawn leaves (0,4) for row 3, but nothing stands on (0,3) and white stays to move
        // until a piece is picked on panel_bingChange.
        Tap((0, 0, 4), (0, 0, 3));
        Assert.Equal("-", Loop(0, 4));
        Assert.Equal("白方", Engine.TextAt(Current));
        Click("Canvas/panel_bingChange/btn_che");
        Assert.Equal("白方车", Loop(0, 3));
        Assert.Null(Engine.TextAt("Canvas/panel_bingChange/btn_che/Text"));
        Assert.Equal("黑方", Engine.TextAt(Current));

        // Black's rook steps aside, then white's new rook at (0,3) runs along row 3 onto the black
        // king at (4,3).
        Tap((0, 7, 5), (0, 6, 5), (0, 0, 3), (0, 4, 3));
        Assert.Equal("您失败了", Engine.TextAt(Result));
    }

    [Fact]
    public void LoopAIv4TakesTheKingItCanReach()
    {
        LoadLoop();
        Setup((0, 4, 10, "白方", T.王), (0, 4, 3, "黑方", T.王), (0, 4, 6, "黑方", T.车), (0, 0, 6, "白方", T.后));
        // The AI plays the black king's owner. Its rook at (4,6) has an open file down to the
        // white king at (4,10), and it takes the king rather than answer the white queen on row 6.
        new Loop_InternationalChessAI_v4(loop.board, At(loop.board, 4, 3).owner).AIBestMove(out AIRestlt r);
        Assert.Equal((new Vector2Int(4, 6), new Vector2Int(4, 10)), (r.from, r.to));
    }

    /// <summary>Held down, the up button moves the copies toward -z, and one that passes z -12 goes round at once to the
    /// far end.</summary>
    [Fact]
    public void LoopHoldingTheScrollButtonWrapsTheCopiesRoundAtZMinus12()
    {
        LoadLoop();
        // The high speed lets copies cross the wrap point within the hold.
        loop.scrollSpeed = 100;
        var (lowest, middle) = Engine.HoldScrollUp(UnityEngine.Object.FindAnyObjectByType<Loop_InternationalChessGameUI>().e_up, loop.chessboardTrans);
        // No copy may stay below -12: a copy that passes it must already have been moved to the
        // far end.
        Assert.InRange(lowest, -12f, 0f);
        Assert.InRange(middle, 14f, 30f);
    }

    [Fact]
    public void LoopAppliesTheMovesRemotePlayersSendOnEveryCopy()
    {
        LoadLoop();
        var type = ChessGameType.Loop_InternationalChess;
        // Each message carries grid coordinates as ints, and the Loop helper then checks that
        // every copy received the change.
        Receive(type, "MoveChessRPC", 3, 9, 3, 7);
        Receive(type, "ClearChessRPC", 4, 9);
        Receive(type, "SwapPiecePositionRPC", 4, 10, 0, 10);
        // The piece moved to (3,7) is turned into a 马, chosen by its type number.
        Receive(type, "SwitchPieceRPC", 3, 7, (int)T.马);
        Assert.Equal(("-", "白方马", "-"), (Loop(3, 9), Loop(3, 7), Loop(4, 9)));
        Assert.Equal(("白方车", "白方王"), (Loop(4, 10), Loop(0, 10)));
    }

    [Fact]
    public void VerticalStartsWithFourSeatsAndItsPiecesCrossBetweenTheBoards()
    {
        LoadV4P();
        Assert.Equal("白方", Engine.TextAt(Current));
        // Two boards hold the four seats: white and black kings on board 0 and blue and red on
        // board 1, at rows 0 and 7.
        Assert.Equal(("白方王", "黑方王", "蓝方王", "红方王"), (V4P(0, 4, 0), V4P(0, 4, 7), V4P(1, 4, 0), V4P(1, 4, 7)));
        Assert.Equal(64, v4p.AllGrids.Count(g => g.Piece != null));

        Tap((0, 3, 1), (0, 3, 3));
        Assert.Equal("红方", Engine.TextAt(Current));
        // From (3,3) on board 0 the pawn can go to (3,4) there, or onto board 1's (3,3) and (3,4);
        // targets read "board:x,y".
        Assert.Equal(new[] { "0:3,4", "1:3,3", "1:3,4" }, At(v4p.boards[0], 3, 3).GetMoveable()
            .Select(g => $"{v4p.BoardIndex(g.ParentBoard as InternationalChessboard)}:{g.coord.x},{g.coord.y}").OrderBy(s => s));
        // Red's castling on board 1 repeats the Loop case: blocked first, then a swap once (5,7)
        // and (6,7) are cleared, after which the turn passes to 黑方.
        Tap((1, 4, 7), (1, 7, 7));
        Assert.Equal(("红方王", "红方车", "红方"), (V4P(1, 4, 7), V4P(1, 7, 7), Engine.TextAt(Current)));
        (v4p.boards[1][new Vector2Int(5, 7)] as InternationalChessGrid).ClearChess();
        (v4p.boards[1][new Vector2Int(6, 7)] as InternationalChessGrid).ClearChess();
        Tap((1, 4, 7), (1, 7, 7));
        Assert.Equal(("红方车", "红方王"), (V4P(1, 4, 7), V4P(1, 7, 7)));
        Assert.Equal("黑方", Engine.TextAt(Current));

        // The vertical message carries the board index before x and y; the piece at board 1's
        // (0,1) becomes blue's queen.
        Receive(ChessGameType.Vertical_4P_InternationalChess, "SwitchPieceRPC", 1, 0, 1, (int)T.后);
        Assert.Equal("蓝方后", V4P(1, 0, 1));
    }

    [Fact]
    public void VerticalWarnsOfChecksKnocksSeatsOutAndTheLastSeatWins()
    {
        LoadV4P();
        Setup((0, 0, 0, "白方", T.王), (0, 0, 2, "白方", T.车), (0, 4, 2, "红方", T.王), (1, 3, 6, "红方", T.兵),
            (0, 4, 0, "黑方", T.王), (1, 0, 7, "黑方", T.马), (0, 7, 0, "蓝方", T.王), (1, 7, 7, "蓝方", T.马));
        // White's rook takes red's king along row 2, so every red piece goes, the pawn on board 1
        // included. From (4,2) the rook checks black's king at (4,0), and red's turn is skipped.
        Tap((0, 0, 2), (0, 4, 2));
        Assert.Equal("红方已被消灭\n", Engine.TextAt("Canvas/txt_diedPawn"));
        Assert.Equal("黑方被白方将军\n", Engine.TextAt("Canvas/txt_wangDanger"));
        Assert.Equal(0, v4p.AllGrids.Count(g => g.Piece != null && g.Piece.owner.pawnName == "红方"));
        Assert.Equal("黑方", Engine.TextAt(Current));

        // Black and blue move knights, then white's rook takes black's king at (4,0), from where
        // row 0 lies open to blue's king at (7,0).
        Tap((1, 0, 7), (1, 1, 5), (1, 7, 7), (1, 6, 5), (0, 4, 2), (0, 4, 0));
        Assert.Equal("蓝方被白方将军\n", Engine.TextAt("Canvas/txt_wangDanger"));
        Assert.Equal("蓝方", Engine.TextAt(Current));
        // After blue's knight goes back, white takes blue's king and is the last seat left.
        Tap((1, 6, 5), (1, 7, 7), (0, 4, 0), (0, 7, 0));
        Assert.Equal("您胜利了！", Engine.TextAt(Result));

        Click("Canvas/panel_over/btn_replay");
        // The first replay step repeats the opening capture: red knocked out and white's rook on
        // (4,2).
        Click("Canvas/slider_replayProgress/btn_next");
        Assert.Equal(("红方已被消灭\n", "白方车"), (Engine.TextAt("Canvas/txt_diedPawn"), V4P(0, 4, 2)));
    }

    [Fact]
    public void VerticalPromotionOnAnotherSeatsBackRankThroughThePanel()
    {
        LoadV4P();
        Setup((0, 4, 0, "白方", T.王), (0, 2, 6, "白方", T.兵), (0, 4, 7, "黑方", T.王));
        // A forwardDir of 1 points the pawn at row 7, black's back rank, so reaching (2,7) counts
        // as promotion.
        At(v4p.boards[0], 2, 6).GetComponent<InternationalChessPiece_Bing>().forwardDir = 1;
        Tap((0, 2, 6), (0, 2, 7));
        Assert.Equal("白方", Engine.TextAt(Current));
        Click("Canvas/panel_bingChange/btn_hou");
        Assert.Equal("白方后", V4P(0, 2, 7));
        Assert.Equal("红方", Engine.TextAt(Current));
    }
}

/// <summary>Where the start's scenes put a grid in the world (taps aim there).</summary>
public static class World
{
    /// <summary>
    /// Copy 1 lies 14 behind copy 0 and copy 2 lies 14 ahead; for example board 2, y 3 gives z =
    /// LoopInternationalBoardZ + 17.
    /// </summary>
    public static Vector3 Loop(int board, int x, int y) => new Vector3(x, 0, Games.LoopInternationalBoardZ + y + new[] { 0, -14, 14 }[board]);

    /// <summary>Vertical chess in its 2D view.</summary>
    public static Vector3 V4P(int board, int x, int y)
    {
        // Board 0 sits V4PBoardX left of centre and board 1 the same distance right. x and y are
        // centred by 3.5 on the 8-grid board, and y runs along a plane tilted V4PTilt degrees, so
        // y 7 gives 3.5 times the sine and cosine of the tilt.
        float a = Games.V4PTilt * Mathf.Deg2Rad;
        return new Vector3((board == 0 ? -1 : 1) * Games.V4PBoardX + x - 3.5f, (y - 3.5f) * (float)System.Math.Sin(a), (y - 3.5f) * (float)System.Math.Cos(a));
    }
}
