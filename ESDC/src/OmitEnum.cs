/*
 * True and False members with matching Descriptions; their underlying values are True 0 and False
 * 1.
 */
using System.ComponentModel;

public enum OmitEnum
{
    [Description("True")]
    True,
    [Description("False")]
    False
};
