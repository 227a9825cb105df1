/*
 * Checks an object's public properties against their data-annotation attributes and records each
 * failure as a numbered code in the shared ErrorLog; nothing is returned. The first failure in an
 * object stops the checks for that object. Collection properties are walked recursively, and each
 * element is checked in its own call.
 */
using ESDC.TaxCoreApi.models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace ESDC
{
    public class Validator
    {
        /// <summary>
        /// obj must not be null, since GetType is called on it. A return inside a nested call ends
        /// only that element's checks, and the caller goes on with the next element.
        /// </summary>
        public void ValidateObject(object obj)
        {
            PropertyInfo[] properties = obj.GetType().GetProperties();
            // Indexer properties are skipped, because GetValue without index arguments would throw
            // on them.
            foreach (PropertyInfo prop in properties.Where(p => p.GetIndexParameters().Length == 0))
            {
                object value = prop.GetValue(obj);

                // RequiredAttribute
                var requiredAttr = prop.GetCustomAttributes(typeof(RequiredAttribute), true).FirstOrDefault() as RequiredAttribute;
                if (requiredAttr != null && value == null)
                {
                    AddError(prop.Name, "2800");
                    return;
                }

                if (value != null)
                {
                    // Empty string
                    if (value is string stringValue && string.IsNullOrWhiteSpace(stringValue))
                    {
                        // A whitespace-only string reports 2805 unless the property is named
                        // cashier. In both cases the length and range checks below are skipped for
                        // it.
                        if (prop.Name != "cashier")
                        {
                            AddError(prop.Name, "2805");
                            return;
                        }
                    }
                    else
                    {
                        // MaxLengthAttribute
                        var maxLengthAttr = prop.GetCustomAttributes(typeof(MaxLengthAttribute), true).FirstOrDefault() as MaxLengthAttribute;
                        if (maxLengthAttr != null)
                        {
                            // Length limits apply only to strings. With MaxLength(3), "abcd" has
                            // length 4 > 3 and reports 2801.
                            if (value is string maxLengthString && maxLengthString.Length > maxLengthAttr.Length)
                            {
                                AddError(prop.Name, "2801");
                                return;
                            }
                        }

                        // MinLengthAttribute
                        var minLengthAttr = prop.GetCustomAttributes(typeof(MinLengthAttribute), true).FirstOrDefault() as MinLengthAttribute;
                        if (minLengthAttr != null)
                        {
                            if (value is string minLengthString && minLengthString.Length < minLengthAttr.Length)
                            {
                                AddError(prop.Name, "2802");
                                return;
                            }
                        }

                        // RangeAttribute
                        var rangeAttr = prop.GetCustomAttributes(typeof(RangeAttribute), true).FirstOrDefault() as RangeAttribute;
                        if (rangeAttr != null)
                        {
                            if (value is IComparable comparableValue)
                            {
                                // Bounds are inclusive: with Range(1, 10), 10 passes and 11
                                // reports 2804.
                                if (comparableValue.CompareTo(rangeAttr.Minimum) < 0 || comparableValue.CompareTo(rangeAttr.Maximum) > 0)
                                {
                                    AddError(prop.Name, "2804");
                                    return;
                                }
                            }
                        }

                        // Distretto ricorsivo sugli oggetti
                        if (value is IEnumerable<object> enumerableValue)
                        {
                            // Strings are never walked here, because string is IEnumerable<char>,
                            // and char, being a value type, does not match IEnumerable<object>.
                            foreach (var item in enumerableValue)
                            {
                                ValidateObject(item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each call adds a separate Error entry that holds a single code.
        /// </summary>
        public void AddError(string propertyName, string errorCode)
        {
            ErrorLog.Instance.AddError(new Error
            {
                property = propertyName,
                errors = new List<string> { errorCode }
            });
        }
    }
}
