using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EVTARIX.obvoDex.EVM
{
    partial class GUI
    {
        private System.ComponentModel.IContainer components = null;
        private TabControl tabControl1;
        private TabPage tabPage_Main, tabPage_LM3642, tabPage_Factory;
        private Button button_GPIO_Read, button_SPI_Read, button_FirmwareVersion_Read, button_MSP430_ReadWord, button_MSP430_ReadByte,
            button_UART_Read, button_Power_Read, button_ADC_Read, button_FEC_Read, button_read_lm3642, button_MFG_Run;
        private TextBox textBox_i2c_lm3642, textBox_read_lm3642, textBox_I2C_BytesRead, textBox_Flags, textBox_reg00_lm3642,
            textBoxGPIO0, textBoxGPIO1, textBoxGPIO2, textBoxGPIO3, textBoxGPIO4, textBoxGPIO5, textBoxGPIO6,
            textBoxGPIO7, textBoxGPIO8, textBoxGPIO9, textBoxGPIO10, textBoxGPIO11, textBoxGPIO12,
            textBox_SPI_CharactersRead, textBox_MSP430_Address, textBox_UART_CharactersRead,
            textBox_ADC0_HEX, textBox_ADC1_HEX, textBox_ADC2_HEX, textBox_ADC3_HEX,
            textBox_ADC0_FLT, textBox_ADC1_FLT, textBox_ADC2_FLT, textBox_ADC3_FLT,
            textBox_FEC0_Count, textBox_FEC0_Frequency, textBox_FEC0_Flag, textBox_FEC1_Count, textBox_FEC1_Frequency, textBox_FEC1_Flag,
            textBox_FEC2_Count, textBox_FEC2_Frequency, textBox_FEC2_Flag, textBox_FEC3_Count, textBox_FEC3_Frequency, textBox_FEC3_Flag,
            textBox_INT_Received, textBox_MFG_Firmware;
        private Label label_FirmwareVersion, label_MSP430_WordReadValue, label_MSP430_ByteReadValue, label_Power_3V3, label_Power_5V0,
            label_Status, label_MFG_Firmware_Result, label_MFG_ADC_DAC_Result, label_MFG_PWM_Result;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            tabControl1 = new TabControl { Dock = DockStyle.Fill };
            tabPage_Main = new TabPage("Main");
            tabPage_LM3642 = new TabPage("LM3642");
            tabPage_Factory = new TabPage("Factory");
            tabControl1.TabPages.AddRange(new[] { tabPage_Main, tabPage_LM3642, tabPage_Factory });
            var userPackets = new GroupBox { Text = "User Packets", Dock = DockStyle.Fill };
            tabPage_Main.Controls.Add(userPackets);

            var main = Panel(userPackets);
            Row(main, "GPIO 0-12", button_GPIO_Read = Request("Read GPIO", GPIO_Status.GPIO_ReadStates),
                textBoxGPIO0 = Box(40), textBoxGPIO1 = Box(40), textBoxGPIO2 = Box(40), textBoxGPIO3 = Box(40), textBoxGPIO4 = Box(40),
                textBoxGPIO5 = Box(40), textBoxGPIO6 = Box(40), textBoxGPIO7 = Box(40), textBoxGPIO8 = Box(40), textBoxGPIO9 = Box(40),
                textBoxGPIO10 = Box(40), textBoxGPIO11 = Box(40), textBoxGPIO12 = Box(40));
            Row(main, "SPI", button_SPI_Read = Request("Read SPI", SPI_Status.SPI_ReadCharacters), textBox_SPI_CharactersRead = Log());
            Row(main, "UART", button_UART_Read = Request("Read UART", UART_Status.UART_ReadCharacters), textBox_UART_CharactersRead = Log());
            Row(main, "Firmware", button_FirmwareVersion_Read = Request("Read Firmware Version", MISC_Status.MISC_ReadFirmwareVersion),
                label_FirmwareVersion = Value());
            Row(main, "MSP430 (hex)", textBox_MSP430_Address = Box(60, false),
                button_MSP430_ReadWord = new Button { Text = "Read Word", AutoSize = true }, label_MSP430_WordReadValue = Value(),
                button_MSP430_ReadByte = new Button { Text = "Read Byte", AutoSize = true }, label_MSP430_ByteReadValue = Value());
            button_MSP430_ReadWord.Click += button_MSP430_Read_Click;
            button_MSP430_ReadByte.Click += button_MSP430_Read_Click;
            Row(main, "Power", button_Power_Read = Request("Read Power Status", USB2ANY_Status.USB2ANY_POWER_READ_STATUS),
                new Label { Text = "3.3 V:", AutoSize = true }, label_Power_3V3 = Value(), new Label { Text = "5 V:", AutoSize = true }, label_Power_5V0 = Value());
            Row(main, "ADC 0-3", button_ADC_Read = Request("ADC Convert and Read", ADC_Status.ADC_ConvertAndRead),
                textBox_ADC0_HEX = Box(40), textBox_ADC0_FLT = Box(), textBox_ADC1_HEX = Box(40), textBox_ADC1_FLT = Box(),
                textBox_ADC2_HEX = Box(40), textBox_ADC2_FLT = Box(), textBox_ADC3_HEX = Box(40), textBox_ADC3_FLT = Box());
            Row(main, "FEC", button_FEC_Read = Request("FEC Count and Read", FEC_Status.FEC_CountAndRead));
            Row(main, "FEC 0", textBox_FEC0_Count = Box(), textBox_FEC0_Frequency = Box(100), textBox_FEC0_Flag = Box(150));
            Row(main, "FEC 1", textBox_FEC1_Count = Box(), textBox_FEC1_Frequency = Box(100), textBox_FEC1_Flag = Box(150));
            Row(main, "FEC 2", textBox_FEC2_Count = Box(), textBox_FEC2_Frequency = Box(100), textBox_FEC2_Flag = Box(150));
            Row(main, "FEC 3", textBox_FEC3_Count = Box(), textBox_FEC3_Frequency = Box(100), textBox_FEC3_Flag = Box(150));
            Row(main, "Interrupts", textBox_INT_Received = Box(400));

            var lm3642 = Panel(tabPage_LM3642);
            Row(lm3642, "Register (hex)", textBox_i2c_lm3642 = Box(60, false), button_read_lm3642 = new Button { Text = "Read" },
                new Label { Text = "Value:", AutoSize = true }, textBox_read_lm3642 = Box());
            button_read_lm3642.Click += button_read_lm3642_Click;
            Row(lm3642, "Bytes read", textBox_I2C_BytesRead = Log());
            Row(lm3642, "Flags (0x0B)", textBox_Flags = Box(400));
            Row(lm3642, "Register 0x00", textBox_reg00_lm3642 = Box());

            var factory = Panel(tabPage_Factory);
            Row(factory, "Self-test", button_MFG_Run = new Button { Text = "Run" });
            button_MFG_Run.Click += button_MFG_Run_Click;
            Row(factory, "Firmware", textBox_MFG_Firmware = Box(100), label_MFG_Firmware_Result = Value());
            Row(factory, "ADC/DAC", label_MFG_ADC_DAC_Result = Value());
            Row(factory, "PWM", label_MFG_PWM_Result = Value());

            label_Status = new Label { Dock = DockStyle.Bottom };
            Controls.Add(tabControl1);
            Controls.Add(label_Status);
            ClientSize = new Size(900, 560);
            Text = "LM3642 Training";
            Load += GUI_Load;
        }

        private static FlowLayoutPanel Panel(Control parent)
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            parent.Controls.Add(panel);
            return panel;
        }

        // A caption label, then the row's controls.
        private static void Row(FlowLayoutPanel panel, string caption, params Control[] controls)
        {
            panel.Controls.Add(new Label { Text = caption, Width = 100 });
            panel.Controls.AddRange(controls);
            panel.SetFlowBreak(controls.Last(), true);
        }

        private static TextBox Box(int width = 70, bool readOnly = true)
        {
            return new TextBox { Width = width, ReadOnly = readOnly };
        }

        private static TextBox Log()
        {
            return new TextBox { Width = 400, Height = 45, ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Vertical };
        }

        private static Label Value()
        {
            return new Label { Text = "-", AutoSize = true };
        }

        // A User Packets button that sends command.
        private Button Request(string text, Enum command)
        {
            var button = new Button { Text = text, AutoSize = true, Tag = command };
            button.Click += button_Send_Click;
            return button;
        }
    }
}
