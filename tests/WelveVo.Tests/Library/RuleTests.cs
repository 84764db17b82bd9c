/*
 * These tests check the validators and a mapper on in-memory models, without the database. A
 * CustomFieldValidator built from one rule is expected to check only fields whose name matches
 * that rule. A date rule given a format is expected to accept only that format. The work order
 * list mapper is expected to flatten the address into text.
 */
using System.Collections.Generic;
using WelveVo.CustomValidator;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using Xunit;

namespace WelveVo.Tests.Library
{
    public class RuleTests
    {
        /// <summary>
        /// Wraps one value as the single data entry of a named field, the shape that the rule's
        /// selector reads.
        /// </summary>
        static CustomFieldVM Field(string name, string value)
        {
            return new CustomFieldVM { FieldName = name, CustomFieldData = new List<CustomFieldDataVM> { new CustomFieldDataVM { FieldValue = value } } };
        }

        [Fact]
        public void CustomFieldRulesApplyOnlyToTheirField()
        {
            var validator = new CustomFieldValidator();
            var rule = new CustomFieldVM { FieldName = "Depth", Caption = "Depth", IsMandatory = true, FieldDataType = "Decimal", FieldLength = 4 };
            validator.AddCustomFieldValidations(f => f.CustomFieldData[0].FieldValue, rule);

            // An empty value is expected to give only the required error, with the caption in its
            // message.
            Assert.Equal("Depth is Required", Assert.Single(validator.Validate(Field("Depth", "")).Errors).ErrorMessage);
            // A negative value with more characters than the length of 4 is expected to fail two
            // checks.
            Assert.Equal(2, validator.Validate(Field("Depth", "-1.25")).Errors.Count);
            Assert.True(validator.Validate(Field("Depth", "2.5")).IsValid);
            // The rule is named Depth, so a field called Width passes even when it is empty.
            Assert.True(validator.Validate(Field("Width", "")).IsValid);
        }

        [Fact]
        public void ADateRuleWithAFormatTakesOnlyThatFormat()
        {
            var validator = new QuarevikValidator<CustomFieldDataVM>();
            validator.AddValidations(d => d.FieldValue, new EntityCaptionVM { Caption = "Install date", FieldType = "Date" }, "dd/MM/yyyy");

            Assert.True(validator.Validate(new CustomFieldDataVM { FieldValue = "31/12/2026" }).IsValid);
            Assert.False(validator.Validate(new CustomFieldDataVM { FieldValue = "2026-12-31" }).IsValid);
        }

        [Fact]
        public void WorkOrderListRowTakesTheAddressText()
        {
            var row = WorkOrderMapper.Map_WorkOrderVM_WorkOrderListVM(new WorkOrderVM { WONumber = "WO-1", Address = new AddressVM { Address = "12 Main St" } });
            Assert.Equal("12 Main St", row.WOAddress);
            // With no address, the row is expected to get an empty string rather than null.
            Assert.Equal(string.Empty, WorkOrderMapper.Map_WorkOrderVM_WorkOrderListVM(new WorkOrderVM { WONumber = "WO-2" }).WOAddress);
        }
    }
}
