/*
 * Options for omitting QR code generation and the textual representation.
 */
namespace ESDC.models;

public class InlineModel
{
    public OmitEnum omitQRCodeGen { get; set; }
    public OmitEnum omitTextualRepresentation { get; set; }
}
