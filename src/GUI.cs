using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace EVTARIX.obvoDex.EVM
{
    public partial class GUI : Form
    {
        byte reg_read;   // the LM3642 register address of the pending read
        string reg_data; // the value read, two hex digits
        bool MFG_FirmwareVersion_OK, MFG_ADC_DAC_OK, MFG_PWM_OK;
        readonly USB2ANY adapter = new USB2ANY();

        public GUI()
        {
            InitializeComponent();
        }

        void InvokeifNeeded(MethodInvoker action)
        {
            if (InvokeRequired) Invoke(action); else action();
        }

        void GUI_Load(object sender, EventArgs e)
        {
            adapter.Received_RawUserData += Received_RawUserData_EventHandler;
            label_Status.Text = adapter.Open() ? "Connected" : "Not connected: no adapter found";
        }

        // Names each flag set in reg_data, the LM3642 Flags register (0x0B).
        void flags()
        {
            string[] names = { "Flash Time-Out", "Thermal Shutdown", "Current Limit", "OVP", "UVLO", "IVFM" };
            int value = Convert.ToInt32(reg_data, 16);
            string set = string.Join(", ", names.Where((name, bit) => (value >> bit & 1) == 1));
            textBox_Flags.Text = set == "" ? "None" : set;
        }

        // The hex address in box, up to max; one that isn't is refused on the status line.
        bool Address(TextBox box, uint max, out uint address)
        {
            bool ok = uint.TryParse(box.Text.Trim(), NumberStyles.HexNumber, null, out address) && address <= max;
            if (!ok) label_Status.Text = "Not a hex address: " + box.Text;
            return ok;
        }

        // The User Packets buttons that send their command (in Tag) with no request bytes.
        void button_Send_Click(object sender, EventArgs e)
        {
            adapter.Send((Enum)((Button)sender).Tag);
        }

        void button_MSP430_Read_Click(object sender, EventArgs e)
        {
            if (Address(textBox_MSP430_Address, 0xFFFF, out uint address))
                adapter.Send(sender == button_MSP430_ReadWord ? MSP430_Status.MSP430_ReadWord : MSP430_Status.MSP430_ReadByte, (byte)address, (byte)(address >> 8));
        }

        // Reads one byte from the LM3642 (I2C slave 0x63) at the register typed in hex.
        void button_read_lm3642_Click(object sender, EventArgs e)
        {
            if (!Address(textBox_i2c_lm3642, 0xFF, out uint address)) return;
            reg_read = (byte)address;
            adapter.Send(I2C_Status.I2C_ReadI2C, 0x63, reg_read, 1);
        }

        void button_MFG_Run_Click(object sender, EventArgs e)
        {
            MFG_FirmwareVersion_OK = MFG_ADC_DAC_OK = MFG_PWM_OK = false;
            adapter.Send(MISC_Status.Factory_Get_Version);
            adapter.Send(ADC_Status.Factory_SetADC_DAC);
            adapter.Send(FEC_Status.Factory_TestPWM);
            // The handler sets each flag on a pass only, so a failing check waits out the timeout.
            DateTime timeout = DateTime.Now.AddSeconds(1);
            while (!(MFG_FirmwareVersion_OK && MFG_ADC_DAC_OK && MFG_PWM_OK) && DateTime.Now < timeout)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            label_MFG_Firmware_Result.Text = MFG_FirmwareVersion_OK ? "PASS" : "FAIL";
            label_MFG_ADC_DAC_Result.Text = MFG_ADC_DAC_OK ? "PASS" : "FAIL";
            label_MFG_PWM_Result.Text = MFG_PWM_OK ? "PASS" : "FAIL";
        }
    }
}
