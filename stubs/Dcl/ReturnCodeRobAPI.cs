// Stand-in for the controller client library: the controller return codes the panel names.
namespace DRAVEVIO.Robotics.Dcl
{
    public enum ReturnCodeRobAPI
    {
        rrNoAccRights = unchecked((int)0xC0048415),
        rrNotExist = unchecked((int)0xC0048401),
        rrDuplicateString = unchecked((int)0xC0048402),
        rrFSOtherError = unchecked((int)0xC0048403),
        CFG_STATE_FAIL = unchecked((int)0xC0049001),
        CFG_INCORRECT_FILENAME_OR_PATH = unchecked((int)0xC0049002),
        CFG_ATTRIBUTE_INVALID_LENGTH = unchecked((int)0xC0049003),
        ERR_CFG_OUT_OF_MEMORY = unchecked((int)0xC0049004),
        ERR_CFG_SYNTAX_MISSING_COMMA = unchecked((int)0xC0049005),
        ERR_CFG_SYNTAX_ILLEGAL_COMMA = unchecked((int)0xC0049006),
        ERR_CFG_SYNTAX_EMPTY_ATTR = unchecked((int)0xC0049007),
        ERR_CFG_SYNTAX_MISS_END_OF_LINE = unchecked((int)0xC0049008),
        ERR_CFG_SYNTAX_ILLEGAL_ATTR_NO = unchecked((int)0xC0049009),
        ERR_CFG_SYNTAX_MISS_ATTR = unchecked((int)0xC004900A),
        ERR_CFG_CFG_VERSION_ERROR = unchecked((int)0xC004900B)
    }
}
