/*
 * Acts as a console front end to the DataProcess singleton. It connects to the port named on the
 * command line and copies each decoded telemetry or settings frame into one shared AirCraft and
 * its UIModel child. Every property change those models raise is printed, and other frames are
 * printed raw. Each line typed on standard input is sent either as a framed command or as a
 * firmware upload run between PauseStandWork and ResumeStandWork. Disconnecting happens once input
 * ends.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using AirMotor.Model;
using AirMotor.Model.Base;
using AirMotor.Model.Enum;
using AirMotor.Service.EventData;
using AirMotor.Service.Events;
using AirMotor.Service.Impl;

namespace AirMotor.Example
{
    /// <summary>
    /// Does the front end's part: keeps one AirCraft up to date from the decoded frames, prints what
    /// it notifies, and sends the commands and firmware typed on standard input.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Main hooks its change events and OnRecivedStandCmd writes the decoded values into it, so
        /// both work on this one instance.
        /// </summary>
        private static readonly AirCraft airCraft = new AirCraft();

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- PORT [BAUD]");
                return;
            }
            // The baud rate is kept as the string ConnectToDevice receives; with only a port
            // given, 115200 is used.
            string baud = args.Length > 1 ? args[1] : "115200";
            Console.WriteLine("serial ports: " + string.Join(", ", SerialPortEntity.GetComList()));

            // The handlers are attached before connecting, so changes caused by the first frames
            // are printed too.
            airCraft.PropertyChanged += (s, e) => PrintChange("AirCraft", airCraft, e);
            airCraft.Children.PropertyChanged += (s, e) => PrintChange("UIModel", airCraft.Children, e);

            DataProcess dataProcess = (DataProcess)DataProcess.GetInstance();
            dataProcess.OnRecivedStandCmd += OnRecivedStandCmd;
            dataProcess.OnRecivedUpdateCmd += (s, e) => Console.WriteLine("upload step " + e.Step + ": " + e.Value + "/" + e.Max);
            dataProcess.ConnectToDevice(args[0], baud);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words[0] == "upload")
                {
                    // The path is everything after the word, so spaces inside it survive the split
                    // above; for "upload my fw.bin" it is "my fw.bin".
                    string path = line.Trim().Substring("upload".Length).Trim();
                    airCraft.Children.FilePath = path;
                    // Frame reading is paused so the stand reader stops taking bytes from the port
                    // while the upload exchanges its own, and it is resumed once the upload
                    // returns.
                    dataProcess.PauseStandWork();
                    var result = dataProcess.YmodemUploadFile(path);
                    dataProcess.ResumeStandWork();
                    Console.WriteLine("upload Status " + result.Status + " " + result.Massage);
                    continue;
                }
                try
                {
                    // CC, CC XX or CC XXXX, all hex: a command with no data, one byte or a ushort
                    byte cmd = byte.Parse(words[0], NumberStyles.HexNumber);
                    // With one word the frame has no data. A second word of one or two hex digits
                    // becomes one data byte, and a longer one becomes a little-endian ushort, so
                    // "86 5" sends data 05 and "86 1234" sends 34 12. Words after the second are
                    // ignored.
                    byte[] buffer = words.Length == 1 ? DataProcess.getCmdBuffer(cmd)
                        : words[1].Length <= 2 ? DataProcess.getCmdBuffer(cmd, byte.Parse(words[1], NumberStyles.HexNumber))
                        : DataProcess.getCmdBuffer(cmd, ushort.Parse(words[1], NumberStyles.HexNumber));
                    dataProcess.SendDate(buffer, 0, buffer.Length);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    // Input reaches this line for a command over two hex digits, data over four,
                    // or text that is not hex; the loop then goes on to the next line.
                    Console.WriteLine("type CC, CC XX, CC XXXX (hex) or upload PATH");
                }
            }
            dataProcess.DisConnectDevice();
        }

        private static void PrintChange(string owner, ModelBase model, PropertyChangedEventArgs e)
        {
            // The value is read back by reflection under the notified name, so each name a model
            // raises must match one of its public properties.
            Console.WriteLine(owner + "." + e.PropertyName + " = " + model.GetType().GetProperty(e.PropertyName).GetValue(model));
        }

        private static void OnRecivedStandCmd(object sender, OnRecivedStandCmdEventArgs e)
        {
            // Dispatch goes by the frame's runtime type: telemetry and settings update the models,
            // while raw-data frames and any other type are only printed.
            if (e.Data is AirMotorInfoData info)
            {
                airCraft.Pitch = info.Pitch;
                airCraft.Roll = info.Roll;
                airCraft.Yaw = info.Yaw;
                airCraft.Ch1 = info.Ch1;
                airCraft.Ch2 = info.Ch2;
                airCraft.Ch3 = info.Ch3;
                airCraft.Ch4 = info.Ch4;
                airCraft.Ch5 = info.Ch5;
                airCraft.Ch6 = info.Ch6;
                airCraft.Ch7 = info.Ch7;
                airCraft.Ch8 = info.Ch8;
                airCraft.Alt = info.Alt;
                airCraft.Num = info.Num;
                airCraft.Lat = info.Lat;
                airCraft.Lng = info.Lng;
                // the raw byte: the property reads it in tenths of a volt
                airCraft.Voltage = info.Voltage;
                airCraft.FlyStatus = info.FlyStatus;
            }
            else if (e.Data is AirMotorTypeData type)
            {
                // Settings go to both models, AirCraft as received and the UIModel child as its
                // copy, where AirType becomes the AirTypes enum.
                airCraft.Sensitivity = type.Sensitivity;
                airCraft.AttitudeSensitivity = type.AttitudeSensitivity;
                airCraft.BatteryType = type.BatteryType;
                airCraft.AirType = type.AirType;
                airCraft.FlyHeight = type.FlyHeight;
                airCraft.WarningVoltage = type.WarningVoltage;
                airCraft.LandingVoltage = type.LandingVoltage;
                airCraft.ReturnHeight = type.ReturnHeight;
                airCraft.ReturnSpeed = type.ReturnSpeed;
                UIModel settings = airCraft.Children;
                settings.Sensitivity = type.Sensitivity;
                settings.AttitudeSensitivity = type.AttitudeSensitivity;
                settings.BatteryType = type.BatteryType;
                settings.Airtype = (AirTypes)type.AirType;
                settings.FlyHeight = type.FlyHeight;
                settings.WarningVoltage = type.WarningVoltage;
                settings.LandingVoltage = type.LandingVoltage;
                settings.ReturnHeight = type.ReturnHeight;
                settings.ReturnSpeed = type.ReturnSpeed;
            }
            else if (e.Data is AirMotorStandData stand)
            {
                Console.WriteLine("0x" + stand.Cmd.ToString("X2") + " data " + BitConverter.ToString(stand.Data).Replace("-", " "));
            }
            else
            {
                // Any other frame is shown by its command byte and data length alone.
                Console.WriteLine("0x" + e.Data.Cmd.ToString("X2") + " length " + e.Data.DataLen);
            }
        }
    }
}
