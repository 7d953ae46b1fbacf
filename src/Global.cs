/// <summary>
/// Values follow declaration order with OK as 0, so inserting a member renumbers the ones after it.
/// </summary>
public enum MessageState
{
    // 摘要:
    //     确定
    OK,
    // 摘要:
    //     是
    YES,
    // 摘要:
    //     否
    NO,
    // 摘要:
    //     知道了
    RATED,
    // 摘要:
    //     提醒
    REMIND,
    // 摘要:
    //     拒绝
    DECLINED,
    CLOSED,
}

public enum PingState
{
    // ping 服务
    PingIng,
    // ping成功
    PingOk,
    // 无法连接服务器
    CanNotConnectServer,
}
