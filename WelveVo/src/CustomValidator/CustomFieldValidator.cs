/*
 * Builds FluentValidation rules for CustomFieldVM objects from a per-field rule description. Every
 * rule added here is guarded by a When that compares the validated object's FieldName with the
 * rule's FieldName. That lets one validator hold rules for many custom fields while each object is
 * checked only against its own. The date, integer and decimal checks let empty values pass, so
 * emptiness is judged only by the mandatory rule.
 */
using System;
using FluentValidation;
using System.Linq.Expressions;
using WelveVo.Models.Common;
using System.Globalization;
using System.Text.RegularExpressions;

namespace WelveVo.CustomValidator
{
    public class CustomFieldValidator : AbstractValidator<CustomFieldVM>
    {
        public CustomFieldValidator()
        { }

        /// <summary>
        /// Each call appends rules and never replaces them, so calling it twice for the same field
        /// doubles the rules and their messages.
        /// </summary>
        public void AddCustomFieldValidations(Expression<Func<CustomFieldVM, string>> propertyExpression, CustomFieldVM validationRules)
        {

            if (validationRules.IsMandatory)
            {
                RuleFor(propertyExpression).NotEmpty().When(s => s.FieldName == validationRules.FieldName).WithMessage(validationRules.Caption + " is Required");
            }

            if (validationRules.FieldLength > 0)
            {
                // Length is enforced only for field types missing from this list; date, time and
                // selection fields skip it even when FieldLength is set.
                switch (validationRules.FieldType)
                {
                    case "Date":
                    case "DateTime":
                    case "Time":
                    case "DropDown":
                    case "ListBox":
                    case "CheckBox":
                        break;
                    default:
                        RuleFor(propertyExpression).Must(x => x == null || x.Length <= validationRules.FieldLength).When(s => s.FieldName == validationRules.FieldName).WithMessage(validationRules.Caption + " Max Length Exceeded");
                        break;
                }
            }

            // Date checks key on FieldType while the number checks below key on FieldDataType, so
            // one field can get both kinds.
            if (validationRules.FieldType == "DateTime" || validationRules.FieldType == "Date" || validationRules.FieldType == "Time")
            {
                RuleFor(propertyExpression).Must(x => string.IsNullOrEmpty(x) || CheckValidDate(x)).When(s => s.FieldName == validationRules.FieldName)
                    .WithMessage("Enter a valid " + validationRules.Caption);
            }

            if (validationRules.FieldDataType == "Integer")
            {
                RuleFor(propertyExpression).Must(x => CheckNumbers(x)).When(s => s.FieldName == validationRules.FieldName)
                           .WithMessage("Please insert valid integer number for " + validationRules.Caption);
            }

            if (validationRules.FieldDataType == "Decimal")
            {
                RuleFor(propertyExpression).Must(x => CheckDecimalNumber(x)).When(s => s.FieldName == validationRules.FieldName)
                           .WithMessage("Please insert valid decimal number for " + validationRules.Caption);


            }






        }



        bool CheckValidDate(string value)
        {
            DateTime result;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        /// <summary>
        /// Pipe characters are removed before matching digits only: "12|34" passes, while "-5",
        /// "1.0" and " 7" fail.
        /// </summary>
        bool CheckNumbers(string value)
        {
            if (string.IsNullOrEmpty(value))
                return true;
            value = value.Replace("|", "");
            if (Regex.Match(value, @"^\d+$").Success)
                return true;
            else return false;
        }
        /// <summary>
        /// Requires at least one leading digit and digits after any dot: "12.5" and "7" pass, while
        /// ".5", "12." and "-1" fail.
        /// </summary>
        bool CheckDecimalNumber(string value)
        {
            if (string.IsNullOrEmpty(value))
                return true;

            if (Regex.Match(value, @"^[0-9]\d*(\.\d+)?$").Success)
                return true;
            else return false;
        }



    }
}
