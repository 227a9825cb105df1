/*
 * Validates invoice items and splits each item's total into tax amounts per tax label, merged
 * across all items. GetLatestGroupId picks the tax rate group in force for the invoice time.
 * CalculateTaxes checks every item's fields in order and passes each valid item to
 * CalculateTaxForItem. That method looks up the item's labels in that group and computes an amount
 * per label according to the label's category type (0, 1 or 2). Most validation failures add an
 * error code to the shared ErrorLog.Instance and return null rather than throwing. Only
 * GetLatestGroupId throws. Each method opens its own MyDbContext.
 */
using ESDC.models;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Runtime.InteropServices.JavaScript.JSType;
using ErrorTax = ESDC.TaxCoreApi.models.Error;
using ErrorLog = ESDC.TaxCoreApi.models.ErrorLog;


namespace ESDC
{
    public class CalculateTax
    {
        /// <summary>
        /// Halves round away from zero rather than to even. For example, 0.03125 becomes 0.0313
        /// here, where banker's rounding would give 0.0312.
        /// </summary>
        private static double RoundTo4DecimalPlaces(double number)
        {
            return Math.Round(number, 4, MidpointRounding.AwayFromZero);
        }

		/// <summary>
		/// With a null or empty argument, returns the groupId of the row with the newest validFrom.
		/// Otherwise the string is parsed with invariant culture, surrounding whitespace is
		/// allowed, and the newest row whose validFrom is not after that time wins. For rows valid
		/// from T1 &lt; T2, a target between them picks T1's group. An unparsable string throws
		/// FormatException. An empty or unmatched table falls through to the error below.
		/// </summary>
		public static int GetLatestGroupId(string valid = null)
		{
            Log.Information("+Date from search "  + valid);
			using (var context = new MyDbContext())
			{
				if (!string.IsNullOrEmpty(valid))
				{
					if (!DateTime.TryParse(valid, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out DateTime targetDate))
					{
						throw new FormatException("Invalid date format: " + valid);
					}

					// The query orders only by validFrom, so the row picked among rows with the
					// same validFrom is not fixed.
					TaxRate lastTaxRate = context.TaxRates
						.Where(tr => tr.validFrom <= targetDate)
						.OrderByDescending(tr => tr.validFrom)
						.FirstOrDefault();

					if (lastTaxRate != null)
					{
                        return lastTaxRate.groupId;
                    }
				} else
				{
					TaxRate lastTaxRate = context.TaxRates
						.OrderByDescending(tr => tr.validFrom)
						.FirstOrDefault();

                    if (lastTaxRate != null)
                    {
                        return lastTaxRate.groupId;
                    }
                }
			}
            // Reached only when neither branch found a row. Error 2310 is recorded before the
            // exception is thrown.
            ErrorTax taxError = new ErrorTax
            {
                property = "Invalid tax labels",
                errors = new List<string> { "2310" }
            };
            ErrorLog.Instance.AddError(taxError);
			throw new Exception("No tax rate found.");
		}

		/// <summary>
		/// The group id is resolved first, so a bad invTime throws before any item is checked.
		/// Items are checked in order, and the first failure records one error and returns null, so
		/// faults in later items go unreported. Error codes follow a pattern: 2800 for a missing or
		/// zero value, 2805 for a value out of range or malformed, 2803 and 2804 for length limits.
		/// </summary>
		public static TotalTaxGroupId CalculateTaxes(List<Item> items, string invTime = null)
        {
            List<LabelTotalTax> labelTotalTaxes = new List<LabelTotalTax>();
            TotalTaxGroupId totalTaxGroupId = new TotalTaxGroupId();

            // The same group id is used for every item, so all labels resolve against one rate
            // set.
            int lastid = GetLatestGroupId(invTime);
            for (int i = 0; i < items.Count; i++)
            {
                Item item = items[i];

                //Items checker start
                if (item.gtin != null)
                {
                    // A null gtin is accepted. An empty gtin gets 2805, and one with a length
                    // outside 8 to 14 characters gets 2803; for example, a 7-character gtin gets
                    // 2803.
                    if (item.gtin == "")
                    {
                        ErrorTax taxError = new ErrorTax
                        {
                            property = $"items[{i}].gtin",
                            errors = new List<string> { "2805" }
                        };
                        ErrorLog.Instance.AddError(taxError);
                        return null;
                    }

                    if (item.gtin.Length < 8 || item.gtin.Length > 14)
                    {
                        ErrorTax taxError = new ErrorTax
                        {
                            property = $"items[{i}].gtin",
                            errors = new List<string> { "2803" }
                        };
                        ErrorLog.Instance.AddError(taxError);
                        return null;
                    }
                }

                // A null name gets 2800, an empty name 2805, and a name longer than 2048
                // characters 2804.
                if (item.name == null)
                {
                    ErrorTax taxError = new ErrorTax
                    {
                        property = $"items[{i}].name",
                        errors = new List<string> { "2800" }
                    };
                    ErrorLog.Instance.AddError(taxError);
                    return null;
                }

                if (item.name == "")
                {
                    ErrorTax taxError = new ErrorTax
                    {
                        property = $"items[{i}].name",
                        errors = new List<string> { "2805" }
                    };
                    ErrorLog.Instance.AddError(taxError);
                    return null;
                }

                if (item.name.Length > 2048)
                {
                    ErrorTax taxError = new ErrorTax
                    {
                        property = $"items[{i}].name",
                        errors = new List<string> { "2804" }
                    };
                    ErrorLog.Instance.AddError(taxError);
                    return null;
                }

                // Quantity must lie between 0.001 and 99999999999.999 inclusive. Zero, negatives
                // and smaller fractions get 2805. The number of decimal places is not checked, so
                // 0.0015 passes.
                if (item.quantity == 0.000m || item.quantity < 0.001m || item.quantity > 99999999999.999m)
                {
                    ErrorTax taxError = new ErrorTax
                    {
                        property = $"items[{i}].quantity",
                        errors = new List<string> { "2805" }
                    };
                    ErrorLog.Instance.AddError(taxError);
                    return null;
                }

                // Zero is reported as missing (2800) before the range check. The next check
                // therefore sees only nonzero prices: negatives, values above the maximum, or
                // values with more than two decimals get 2805. For example, 1.005 rounds to 1.00,
                // differs from itself, and is rejected.
                if (item.unitPrice == 0)
                {
                    ErrorTax taxError = new ErrorTax
                    {
                        property = $"items[{i}].unitPrice",
                        errors = new List<string> { "2800" }
                    };
                    ErrorLog.Instance.AddError(taxError);
                    return null;
                }

                if (item.unitPrice == 0.00m || item.unitPrice < 0.00m || item.unitPrice > 99999999999999.99m || decimal.Round(item.unitPrice,2) != item.unitPrice)
                {
                    ErrorTax taxError = new ErrorTax
                    {
                        property = $"items[{i}].unitPrice",
                        errors = new List<string> { "2805" }
                    };
                    ErrorLog.Instance.AddError(taxError);
                    return null;
                }

                // Same scheme as unitPrice: zero gets 2800, and a negative value, a value above
                // the maximum or a value with more than two decimals gets 2805.
                if (item.totalAmount == 0)
                {
                    ErrorTax taxError = new ErrorTax
                    {
                        property = $"items[{i}].totalAmount",
                        errors = new List<string> { "2800" }
                    };
                    ErrorLog.Instance.AddError(taxError);
                    return null;
                }

                if (item.totalAmount < 0.00m || item.totalAmount > 99999999999999.99m || decimal.Round(item.totalAmount,2) != item.totalAmount)
                {
                    ErrorTax taxError = new ErrorTax
                    {
                        property = $"items[{i}].totalAmount",
                        errors = new List<string> { "2805" }
                    };
                    ErrorLog.Instance.AddError(taxError);
                    return null;
                }
                //Items checker end

                List<ItemTaxAmountPerLabel> labelWithTax = CalculateTaxForItem(item, i, lastid);
                // Null means CalculateTaxForItem has already recorded its own error.
                if(labelWithTax == null)
                {
                    return null;
                }

                foreach (var labelAmount in labelWithTax)
                {
                    // The first occurrence of a label creates its total, rounded to 4 places, and
                    // fixes its orderId, rate and category from that item. Later occurrences add
                    // their unrounded amount, so a total can carry more decimals. For example,
                    // label X with 1.5 from one item and 0.25 from another totals 1.75.
                    var totalLabelAmount = labelTotalTaxes.FirstOrDefault(lt => lt.label == labelAmount.label);

                    if (totalLabelAmount == null)
                    {
                        labelTotalTaxes.Add(new LabelTotalTax
                        {
                            label = labelAmount.label,
                            amount = RoundTo4DecimalPlaces(labelAmount.amount),
                            orderId = labelAmount.orderId,
                            rate = labelAmount.rate,
                            categoryName = labelAmount.name,
                            categoryType = labelAmount.categoryType
                        });
                        // Rebuilt whenever a new label appears, but always around the same list,
                        // so later additions and increments show in the returned object. If no
                        // label is ever added, for example with an empty items list, the default
                        // object created above is returned.
                        totalTaxGroupId = new TotalTaxGroupId
                        {
                            groupId = lastid,
                            labelTotalTax = labelTotalTaxes
                        };
                    }
                    else
                    {
                        totalLabelAmount.amount += labelAmount.amount;
                    }
                }
            }

            foreach (var labelTotalTax in labelTotalTaxes)
            {
                Log.Information($"+Label: {labelTotalTax.label}, Total Tax: {labelTotalTax.amount}, OrderId: {labelTotalTax.orderId}, rate: {labelTotalTax.rate} , categoryType {labelTotalTax.categoryType}");
            }

            return totalTaxGroupId;
        }



        /// <summary>
        /// Returns one entry per label for one item, or null after recording an error. Type-2
        /// labels tax quantity × rate. Type-0 and type-1 labels take a share of resSum: the gross
        /// total less the type-2 amounts. Labels are compared as uppercase against the stored
        /// labels. Labels of any other category type get no entry.
        /// </summary>
        private static List<ItemTaxAmountPerLabel> CalculateTaxForItem(Item item, int itemIndex , int lastGroupId)
        {
            double tax = 0.0;
            double taxForQuantity = 0;
            // Starts as the gross total. It is lowered only inside the type-2 loop, when a
            // non-type-2 label follows the type-2 labels.
            double resSum = (double)item.totalAmount;
            List<ItemTaxAmountPerLabel> itemTaxAmountPerLabels = new List<ItemTaxAmountPerLabel>();
            using (var context = new MyDbContext())
            {

                if (item.labels != null && item.labels.Count > 0)
                {
                    // Labels that have a type-2 rate in the group come first, then the rest
                    // alphabetically. For example, ["A","F"] with F of type 2 becomes ["F","A"],
                    // so F's quantity tax is summed before resSum is recomputed for A.
                    var sortedLabels = item.labels
                        .OrderByDescending(label => context.TaxRates.Any(tr => tr.groupId == lastGroupId && tr.label == label.ToUpper() && tr.categoryType == 2))
                        .ThenBy(label => label)
                        .ToList();

                    HashSet<string> seenLabels = new HashSet<string>();

                    // Validation walks the request's own label order so that index j in the error
                    // path matches the input. An unknown label gets 2310. A repeated label,
                    // compared case-insensitively through ToUpper, gets 2805.
                    for (int j = 0; j < item.labels.Count; j++)
                    {
                        var label = item.labels[j];
                        if (!context.TaxRates.Any(tr => tr.groupId == lastGroupId && tr.label == label.ToUpper()))
                        {
                            ErrorTax taxError = new ErrorTax
                            {
                                property = $"items[{itemIndex}].labels[{j}]",
                                errors = new List<string> { "2310" }
                            };
                            ErrorLog.Instance.AddError(taxError);
                            Log.Information($"-Wrong label: {label} in items[{itemIndex}].labels[{j}]");
                            return null;
                        }

                        if (!seenLabels.Add(label.ToUpper()))
                        {
                            ErrorTax taxError = new ErrorTax
                            {
                                property = $"items[{itemIndex}].labels[{j}]",
                                errors = new List<string> { "2805" }
                            };
                            ErrorLog.Instance.AddError(taxError);
                            Log.Information($"-Duplicate label: {label} in items[{itemIndex}].labels[{j}]");
                            return null;
                        }
                    }

                    // Flags for which category types appear among the item's labels. They choose
                    // the branches below.
                    bool hasType2 = item.labels.Any(label => context.TaxRates.Any(tr => tr.groupId == lastGroupId && tr.label == label.ToUpper() && tr.categoryType == 2));
                    bool hasType0 = item.labels.Any(label => context.TaxRates.Any(tr => tr.groupId == lastGroupId && tr.label == label.ToUpper() && tr.categoryType == 0));
                    bool hasType1 = item.labels.Any(label => context.TaxRates.Any(tr => tr.groupId == lastGroupId && tr.label == label.ToUpper() && tr.categoryType == 1));


                    if (hasType2)
                    {
                        foreach (var label in sortedLabels)
                        {
                            ItemTaxAmountPerLabel itemTaxAmountPerLabel = new ItemTaxAmountPerLabel();
                            var taxRate = context.TaxRates.FirstOrDefault(tr => tr.groupId == lastGroupId && tr.label == label.ToUpper());
                            // res and tax are only read by the log at the end and do not affect
                            // the returned amounts.
                            double res = 0;
                            if (taxRate != null)
                            {
                                if (taxRate.categoryType == 2)
                                {
                                    // For example, quantity 2 with rate 1.5 gives 3.0. The amount
                                    // is not rounded here but when it is first merged in
                                    // CalculateTaxes.
                                    double taxAmountForQuantity = (double)item.quantity * taxRate.rate;
                                    res += taxAmountForQuantity;
                                    taxForQuantity += taxAmountForQuantity;
                                    tax += res;
                                    itemTaxAmountPerLabel.rate = taxRate.rate;
                                    itemTaxAmountPerLabel.label = taxRate.label;
                                    itemTaxAmountPerLabel.amount = taxAmountForQuantity;
                                    itemTaxAmountPerLabel.orderId = taxRate.orderId;
                                    itemTaxAmountPerLabel.categoryType = taxRate.categoryType;
                                    itemTaxAmountPerLabel.name = taxRate.name;
                                    itemTaxAmountPerLabels.Add(itemTaxAmountPerLabel);
                                    Log.Information("+Quantity tax "+ taxAmountForQuantity);
                                }
                                else
                                {
                                    // Runs for each non-type-2 label. Because type-2 labels are
                                    // sorted first, the value is always the total minus all
                                    // quantity taxes. Without type-2 labels this loop is skipped
                                    // and resSum stays equal to totalAmount.
                                    resSum = (double)item.totalAmount - taxForQuantity;
                                    Log.Information("+The amount for other categories from the first condition " + resSum);
                                }
                            }
                            else
                            {
                                Log.Information("-Tax category not found");
                                break;
                            }
                        }
                    }

                    // With only type-0 percentage labels, each one takes resSum × rate / (100 +
                    // sum of all type-0 rates). For example, resSum 118 with type-0 rates 10 and 8
                    // gives 10 and 8. Type-2 labels are skipped in this loop.
                    if (hasType0 && !hasType1)
                    {
                        foreach (var label in sortedLabels)
                        {
                            ItemTaxAmountPerLabel itemTaxAmountPerLabel = new ItemTaxAmountPerLabel();
                            var taxRate = context.TaxRates.FirstOrDefault(tr => tr.groupId == lastGroupId && tr.label == label.ToUpper());
                            if (taxRate.categoryType == 0)
                            {
                                double taxAmountForSum = RoundTo4DecimalPlaces(resSum * taxRate.rate / (100 + SumTaxRates(sortedLabels, context, taxRate.categoryType , lastGroupId)));
                                tax += taxAmountForSum;
                                itemTaxAmountPerLabel.rate = taxRate.rate;
                                itemTaxAmountPerLabel.label = taxRate.label;
                                itemTaxAmountPerLabel.amount = taxAmountForSum;
                                itemTaxAmountPerLabel.orderId = taxRate.orderId;
                                itemTaxAmountPerLabel.categoryType = taxRate.categoryType;
                                itemTaxAmountPerLabel.name = taxRate.name;
                                itemTaxAmountPerLabels.Add(itemTaxAmountPerLabel);
                                Log.Information("+Tax for sum ct0 " + taxAmountForSum);
                            }
                        }
                        Log.Information("+There is only one category with CT 0 here");
                    }
                    else
                    {
                        // Runs when any type-1 label is present, and also when no type-0 label is
                        // present; in that case only type-1 labels, if any, get entries here.
                        Log.Information("+Total labels " + sortedLabels.Count);
                        foreach (var label in sortedLabels)
                        {
                            ItemTaxAmountPerLabel itemTaxAmountPerLabel = new ItemTaxAmountPerLabel();
                            var taxRate = context.TaxRates.FirstOrDefault(tr => tr.groupId == lastGroupId && tr.label == label.ToUpper());
                            if (taxRate.categoryType == 1)
                            {
                                // The type-1 rates are first stripped from resSum, then this
                                // label's share is taken. For example, resSum 110 with a single
                                // type-1 rate of 10 gives 110 / 1.1 × 0.1 = 10 after rounding.
                                double taxAmountForSum = RoundTo4DecimalPlaces(resSum / (1 + (SumTaxRates(sortedLabels, context, taxRate.categoryType , lastGroupId) / 100)) * (taxRate.rate / 100));
                                tax += taxAmountForSum;
                                Log.Information("+Tax for cat 1 " + taxAmountForSum);
                                Log.Information(taxRate.label);
                                itemTaxAmountPerLabel.rate = taxRate.rate;
                                itemTaxAmountPerLabel.label = taxRate.label;
                                itemTaxAmountPerLabel.amount = taxAmountForSum;
                                itemTaxAmountPerLabel.orderId = taxRate.orderId;
                                itemTaxAmountPerLabel.categoryType = taxRate.categoryType;
                                itemTaxAmountPerLabel.name = taxRate.name;
                                itemTaxAmountPerLabels.Add(itemTaxAmountPerLabel);
                            }
                            else if (taxRate.categoryType == 0)
                            {
                                // categoryType + 1 is 1 here, so the base is resSum less all
                                // type-1 rates. The type-0 share is then taken from that base. For
                                // example, resSum 121 with type-1 rate 10 and type-0 rate 10 gives
                                // a base of 110, so the type-1 label gets 11 and the type-0 label
                                // 110 × 10 / 110 = 10.
                                double taxAmountForSum = RoundTo4DecimalPlaces(resSum / (1 + (SumTaxRates(sortedLabels, context, taxRate.categoryType + 1 , lastGroupId) / 100)) * (taxRate.rate / (100 + SumTaxRates(sortedLabels, context, taxRate.categoryType , lastGroupId))));
                                tax += taxAmountForSum;
                                Log.Information("+Tax when there are both 1 and 0 " + taxAmountForSum);
                                itemTaxAmountPerLabel.rate = taxRate.rate;
                                itemTaxAmountPerLabel.label = taxRate.label;
                                itemTaxAmountPerLabel.amount = taxAmountForSum;
                                itemTaxAmountPerLabel.orderId = taxRate.orderId;
                                itemTaxAmountPerLabel.categoryType = taxRate.categoryType;
                                itemTaxAmountPerLabel.name = taxRate.name;
                                itemTaxAmountPerLabels.Add(itemTaxAmountPerLabel);
                            }
                        }
                        Log.Information("+category 1 is here");
                    }

                    // Only logged; the caller rounds and sums the returned entries itself.
                    Log.Information("+Total tax round to 4 : {Value}" , RoundTo4DecimalPlaces(tax));

                    Log.Information("+Label number " + itemTaxAmountPerLabels.Count);
                    return itemTaxAmountPerLabels;
                }
                // Reached only when the labels list is null or empty, which gets 2800.
                ErrorTax labelsError = new ErrorTax
                {
                    property = $"items[{itemIndex}].labels",
                    errors = new List<string> { "2800" }
                };
                ErrorLog.Instance.AddError(labelsError);
                Log.Information($"-Empty labels list in items[{itemIndex}]");
                return null;
            }
        }

        /// <summary>
        /// For each label, sums the rates of rows in the group with that uppercase label and the
        /// given category type, then adds these sums. Labels of other types add 0. For example,
        /// labels A (type 0, 10), B (type 0, 8) and C (type 1, 20) with type 0 give 18. Each label
        /// costs one query.
        /// </summary>
        private static double SumTaxRates(List<string> labels, MyDbContext context, int categoryType, int lastGroupId)
        {
            return labels.Select(l => context.TaxRates.Where(tr => tr.groupId == lastGroupId && tr.label == l.ToUpper() && tr.categoryType == categoryType).Sum(tr => tr.rate)).Sum();
        }
    }
}
