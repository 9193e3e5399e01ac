/*
 * Decodes raw message bytes into typed objects for an IProtoTransfer caller. translate derives a
 * module number from the command and hands off to a per-module method. That method matches the
 * exact command against each message type's CMD constant and calls ProtoMeditor.decode for the
 * matching type. Commands with no matching module or type yield null.
 */
using common;
using proto;


/// <summary>
/// 数据转模块数据
/// </summary>
public class VoTransfer : IProtoTransfer 
{
    public object translate(int cmd,byte[] bytes)
    {
        // Integer division drops the last two digits: cmd 1103 gives 11 (ROLE) and cmd 9001 gives
        // 90 (LOL).
        int module = cmd / 100;
        switch (module)
        {
        case ModuleType.LOGIN: return loginTranslate(cmd, bytes);
        case ModuleType.ROLE: return roleTranslate(cmd, bytes);
        case ModuleType.LOL : return lolTranslate(cmd, bytes);
        }
        // Reached when no module case matches, for example cmd 1205 gives 12, so callers must
        // handle null.
        return null;
    }

    public object loginTranslate(int cmd, byte[] bytes)
    {
        switch (cmd)
        {                
                case m_1001_toc.CMD: return ProtoMeditor.decode<m_1001_toc>(bytes);
                case m_1002_toc.CMD: return ProtoMeditor.decode<m_1002_toc>(bytes);
                case m_1003_toc.CMD: return ProtoMeditor.decode<m_1003_toc>(bytes);
                case m_1004_toc.CMD: return ProtoMeditor.decode<m_1004_toc>(bytes);
                case m_1098_toc.CMD: return ProtoMeditor.decode<m_1098_toc>(bytes);
                case m_1099_toc.CMD: return ProtoMeditor.decode<m_1099_toc>(bytes);
        }
        // Also null for a login-range command that matches none of the listed CMD constants.
        return null;
    }

    public object roleTranslate(int cmd, byte[] bytes)
    {
        switch (cmd)
        {                
                case m_1101_toc.CMD: return ProtoMeditor.decode<m_1101_toc>(bytes);
                case m_1102_toc.CMD: return ProtoMeditor.decode<m_1102_toc>(bytes);
                case m_1103_toc.CMD: return ProtoMeditor.decode<m_1103_toc>(bytes);
                case m_1104_toc.CMD: return ProtoMeditor.decode<m_1104_toc>(bytes);
                case m_1105_toc.CMD: return ProtoMeditor.decode<m_1105_toc>(bytes);
                case m_1106_toc.CMD: return ProtoMeditor.decode<m_1106_toc>(bytes);
                case m_1107_toc.CMD: return ProtoMeditor.decode<m_1107_toc>(bytes);
                case m_1108_toc.CMD: return ProtoMeditor.decode<m_1108_toc>(bytes);
                case m_1109_toc.CMD: return ProtoMeditor.decode<m_1109_toc>(bytes);
                case m_1197_toc.CMD: return ProtoMeditor.decode<m_1197_toc>(bytes);
        }
        return null;
    }

    /// <summary>
    /// This module handles only one command type.
    /// </summary>
    public object lolTranslate(int cmd, byte[] bytes)
    {
        switch (cmd)
        {
            case m_9001_toc.CMD: return ProtoMeditor.decode<m_9001_toc>(bytes);
        }
        return null;
    }

}
