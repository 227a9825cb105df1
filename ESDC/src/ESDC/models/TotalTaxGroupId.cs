using System.Collections.Generic;

namespace ESDC.models;
/// <summary>
/// Groups per-label tax totals under one integer group id.
/// </summary>
public class TotalTaxGroupId
{
    public int groupId { get; set; }

    public List<LabelTotalTax> labelTotalTax { get; set; }
}
