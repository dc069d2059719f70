/// <summary>LanguageDic's cn→en pairs, as the scene holds them: every string src/ passes to GetCurrentLanguage.</summary>
public static class Language
{
    static CnToEn P(string cn, string en) => new CnToEn { cn = cn, en = en };

    public static CnToEn[] Pairs => pairs.ToArray();

    /// <summary>A game's file adds the pairs of the strings its scene shows.</summary>
    public static void Add(string cn, string en) => pairs.Add(P(cn, en));

    static readonly System.Collections.Generic.List<CnToEn> pairs = new()
    {
        P("正在连接服务器", "Connecting to server"),
        P("已连接", "Connected"),
        P("未连接", "Not connected"),
        P("已加入房间", "Joined a room"),
        P("人在线", "online"),
        P("用户人数", "Users"),
        P("您的级别不能解锁此游戏，请继续努力！", "Your level cannot unlock this game yet. Keep going!"),
        P("您胜利了！", "You win!"),
        P("您失败了", "You lose"),
        P("平局", "Draw"),
        P("旋转\n缩放", "Rotate\nZoom"),
        P("落子\n模式", "Place\nmode"),
        P("黑方", "Black"),
        P("红方", "Red"),
        P("蓝方", "Blue"),
        P("黑子", "Black"),
        P("白子", "White"),
    };
}
