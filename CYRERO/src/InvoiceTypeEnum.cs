/// <summary>
/// Lists the five invoice kinds, from Normal (value 0) through Advance (4).
/// </summary>
public enum InvoiceTypeEnum
{
	Normal,
	ProForma,
	Copy,
	Training,
	Advance
}
