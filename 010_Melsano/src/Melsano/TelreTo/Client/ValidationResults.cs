/*
 * Wraps the API's validation results in read-only client objects and prints them as indented text.
 * ValidationResults turns each list of item models into ValidationItem objects. Each item turns
 * its own inner results into another ValidationResults, so the model tree is copied to any depth.
 * ToString walks the same tree, adding one tab per nesting level.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melsano.Pki;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Validation results answered by the TelreTo API (<see cref="ValidationResultsModel"/>).
    /// </summary>
    public class ValidationResults
    {
        public List<ValidationItem> PassedChecks { get; }
        public List<ValidationItem> Errors { get; }
        public List<ValidationItem> Warnings { get; }

        /// <summary>
        /// Valid when there are no errors (warnings are allowed).
        /// </summary>
        public bool IsValid => Errors.Count == 0;

        public ValidationResults(ValidationResultsModel model)
        {
            // toItems maps a null list to an empty one, so the three lists are never null after
            // construction and IsValid and append can read Count directly. A null model itself
            // throws here.
            PassedChecks = toItems(model.PassedChecks);
            Errors = toItems(model.Errors);
            Warnings = toItems(model.Warnings);
        }

        private static List<ValidationItem> toItems(List<ValidationItemModel> models) =>
            models?.Select(m => new ValidationItem(m)).ToList() ?? new List<ValidationItem>();

        public override string ToString() => ToString(0);

        internal string ToString(int indentationLevel)
        {
            var text = new StringBuilder();
            append(text, "Errors", Errors, indentationLevel);
            append(text, "Warnings", Warnings, indentationLevel);
            append(text, "Passed checks", PassedChecks, indentationLevel);
            return text.ToString();
        }

        private static void append(StringBuilder text, string title, List<ValidationItem> items, int indentationLevel)
        {
            if (items.Count == 0)
            {
                return;
            }
            // Only non-empty sections print, in the order errors, warnings, passed checks. For
            // example, at level 1 with one error, the output is a tab and "Errors:", then a tab
            // and "- " before the item.
            var indent = new string('\t', indentationLevel);
            text.AppendLine($"{indent}{title}:");
            foreach (var item in items)
            {
                text.AppendLine($"{indent}- {item.ToString(indentationLevel)}");
            }
        }
    }

    /// <summary>
    /// One check of <see cref="ValidationResults"/>.
    /// </summary>
    public class ValidationItem
    {
        public ValidationItemTypes Type { get; }
        public string Message { get; }
        public string Detail { get; }
        public ValidationResults InnerValidationResults { get; }

        public ValidationItem(ValidationItemModel model)
        {
            Type = model.Type;
            Message = model.Message;
            Detail = model.Detail;
            if (model.InnerValidationResults != null)
            {
                InnerValidationResults = new ValidationResults(model.InnerValidationResults);
            }
        }

        public override string ToString() => ToString(0);

        internal string ToString(int indentationLevel)
        {
            // A null or empty Detail gives just the Message; otherwise Message "Revoked" with
            // Detail "CRL" gives "Revoked (CRL)". Inner results then start on a new line, one
            // level deeper.
            var text = string.IsNullOrEmpty(Detail) ? Message : $"{Message} ({Detail})";
            return InnerValidationResults == null ? text : text + "\n" + InnerValidationResults.ToString(indentationLevel + 1);
        }
    }
}
