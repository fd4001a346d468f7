/*
 * Checks by reflection that each settable property of AirCraft and UIModel raises PropertyChanged
 * once, under its own name, only when its value changes, and that Voltage reads a raw value as
 * volts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AirMotor.Model;
using AirMotor.Model.Base;
using Xunit;

namespace AirMotor.Tests
{
    public class ModelTests
    {
        // Sets every bindable property twice: the first change notifies once under the property's
        // own name, the same value again notifies nothing.
        private static void AssertNotifiesOnChangeOnly(ModelBase model)
        {
            foreach (var property in model.GetType().GetProperties())
            {
                // Children holds the nested model, so it gets no test value.
                if (property.Name == "Children")
                    continue;
                Type type = property.PropertyType;
                // Strings get a file name, enums their member of value 1, and other property types
                // the number 1 converted to their type.
                object value = type == typeof(string) ? "firmware.bin"
                    : type.IsEnum ? Enum.ToObject(type, 1)
                    : Convert.ChangeType(1, type);
                var raised = new List<string>();
                PropertyChangedEventHandler handler = (s, e) => raised.Add(e.PropertyName);
                model.PropertyChanged += handler;
                property.SetValue(model, value);
                property.SetValue(model, value);
                model.PropertyChanged -= handler;
                Assert.Equal(new[] { property.Name }, raised);
            }
        }

        [Fact]
        public void AirCraftAndUIModelNotifyOnlyWhenAValueChanges()
        {
            AssertNotifiesOnChangeOnly(new AirCraft());
            AssertNotifiesOnChangeOnly(new UIModel());
        }

        [Fact]
        public void VoltageReadsTheRawValueInTenths()
        {
            var airCraft = new AirCraft { Voltage = 126 };
            // A stored 126 reads back as 12.6, compared to four decimal places.
            Assert.Equal(12.6f, airCraft.Voltage, 4);
        }
    }
}
