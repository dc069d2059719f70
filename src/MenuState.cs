/// <summary>
/// The menu's server-connection and room-joined states.
/// </summary>
public enum MenuState
{
    正在连接服务器,
    已连接,
    未连接,
    已加入房间
}
