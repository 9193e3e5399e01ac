using System.Collections.Generic;
using common;
using proto;
using Xunit;

public class ProtoTests
{
    [Fact]
    public void RoleMessageRoundTripsThroughProtoMeditor()
    {
        var toc = new m_1001_toc
        {
            id = 7,
            info = new p_role_info
            {
                role_id = 1001,
                nick_name = "玩家一",
                icon = "head.png",
                gold = 500,
                diamond = 3,
                openid = "oABC",
                free_fish_num = 2,
                list = { new p_fish_info { id = 1, type = 4 }, new p_fish_info { id = 2, type = 9 } }
            }
        };

        byte[] bytes = ProtoMeditor.encode(toc);
        m_1001_toc back = ProtoMeditor.decode<m_1001_toc>(bytes);

        Assert.Equal(7u, back.id);
        Assert.Equal("玩家一", back.info.nick_name);
        Assert.Equal(500u, back.info.gold);
        Assert.Equal("oABC", back.info.openid);
        Assert.Equal(new uint[] { 4, 9 }, back.info.list.ConvertAll(f => f.type).ToArray());
        Assert.Null(ProtoMeditor.decode<m_1001_toc>(new byte[0]));
    }
}
