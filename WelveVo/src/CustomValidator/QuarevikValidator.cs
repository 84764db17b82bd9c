/*
 * Generic FluentValidation base whose AddValidations turns an EntityCaptionVM into required, date
 * and maximum-length rules for one property of any type. Values are checked through ToString, so
 * dates and lengths are judged on their text form. These rules carry no When guard and apply to
 * every validated instance.
 */
using System;
using FluentValidation;
using System.Linq.Expressions;
using WelveVo.Models.Common;
using System.Globalization;
using System.Text.RegularExpressions;

namespace WelveVo.CustomValidator
{
    public class QuarevikValidator<T> : AbstractValidator<T>
    {
        /// <summary>
        /// An empty IsRequiredMsg is still used as the message because only null falls back,
        /// whereas an empty MaxLengthMsg falls back to the default text.
        /// </summary>
        public void AddValidations<U>(Expression<Func<T, U>> propertyExpression, EntityCaptionVM validationRules, string format = null)
        {
            if (validationRules.IsRequired)
            {
                if (validationRules.IsRequiredMsg != null)
                {
                    RuleFor(propertyExpression).NotEmpty().WithMessage(validationRules.IsRequiredMsg);
                }
                else
                {
                    RuleFor(propertyExpression).NotEmpty().WithMessage(validationRules.Caption + " is required");
                }
            }

            if (validationRules.FieldType == "Date")
            {
                // With no format the value is parsed with invariant culture; with a format it
                // must match that format exactly.
                if (string.IsNullOrEmpty(format))
                {
                    RuleFor(propertyExpression).Must(x => x == null || x.ToString() == "" || CheckValidDate(x.ToString()))
                    .WithMessage("Enter a valid " + validationRules.Caption);
                }
                else
                {
                    // TryParseExact with DateTimeStyles.None demands the exact pattern, so added
                    // spaces or a different separator make the value fail.
                    RuleFor(propertyExpression).Must(x => x == null || x.ToString() == "" || CheckValidDateFromFormat(x.ToString(), format))
                    .WithMessage("Enter a valid " + validationRules.Caption);
                }
            }

            if (validationRules.MaxLength > 0)
            {
                if (!string.IsNullOrEmpty(validationRules.MaxLengthMsg))
                {
                    // Length is that of the text form, so an int 12345 against MaxLength 4 fails
                    // with five characters.
                    RuleFor(propertyExpression).Must(x => x == null || x.ToString().Length <= validationRules.MaxLength).WithMessage(validationRules.MaxLengthMsg);
                }
                else
                {
                    RuleFor(propertyExpression).Must(x => x == null || x.ToString().Length <= validationRules.MaxLength).WithMessage("Max length exceeded for" + validationRules.Field);
                }
            }

        }

        bool CheckValidDateFromFormat(string value, string format)
        {
            DateTime result;
            return DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }
        bool CheckValidDate(string value)
        {
            DateTime result;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }
        public bool EmailValidator(string target)
        {
            if (Regex.Match(target, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$").Success)
                return true;
            else return false;
        }


    }
}
