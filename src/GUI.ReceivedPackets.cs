/*
 * Takes each packet object handed to the form, switches on its packet type, casts it to the
 * matching packet class and writes its fields into form controls. Byte reads from I2C, SPI and
 * UART are shown as space-separated hex lines, and GPIO states as appended 0/1 digits. Firmware,
 * power, ADC and frequency-counter results are formatted into labels and text boxes. Three factory
 * packet types only set the MFG_*_OK flags when their values fall inside fixed windows. The form
 * fields reg_read and reg_data are shared with the rest of the class: this file reads reg_read and
 * writes reg_data.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;

namespace EVTARIX.obvoDex.EVM 
{
    public partial class GUI : Form
    {
        /// <summary>
        /// The software will vector here when the the thread (the RX Thread) has a packet which you asked the
        /// thread to give it to you (you did so in the main tab user packets section).  
        /// The reason for the thread and the wait up here is to not block the main GUI thread waiting on a RX
        /// from I2C, GPIO, SPI, UART,....
        /// </summary>
        private void Received_RawUserData_EventHandler(USB2ANY_Interrupt_Status Interrupt_Status, Base_Object Base_Obj, byte[] RawData)
        {

            unsafe
            {
                // All control updates happen inside the delegate given to InvokeifNeeded, so every
                // case below runs as one unit per packet.
                InvokeifNeeded(delegate
                {
                    // Each case casts Base_Obj to the class that belongs to its packet type; if
                    // the object is of another class, the cast throws InvalidCastException.
                    switch (Base_Obj.Packet_Type())
                    {
                        case I2C_Status.I2C_ReadI2C:
                            I2C_Packet_BytesRead I2CPkt = (I2C_Packet_BytesRead)Base_Obj;

                            string s = "";
                            // Builds one hex line from every byte read, e.g. bytes {0x1A, 0x05}
                            // give "1A 05 " and then "\r\n". reg_data always takes the first byte,
                            // so it ends up the same however many bytes there are. With an empty
                            // read the loop is skipped, and reg_data and both LM3642 boxes keep
                            // their earlier values.
                            for (int i = 0; i < I2CPkt.ReadBytes.Length; i++)
                            {
                                s += I2CPkt.ReadBytes[i].ToString("X2") + " ";
                                reg_data = I2CPkt.ReadBytes[0].ToString("X2");
                                textBox_i2c_lm3642.Text = reg_read.ToString("X2");
                                textBox_read_lm3642.Text = reg_data;
                            }
                            s += "\r\n";
                            textBox_I2C_BytesRead.AppendText(s);

                            // reg_read is set outside this file and chooses which register view
                            // the first byte feeds. 0x0B goes to flags(), 0x00 goes to the reg00
                            // box, and any other register only updates the shared boxes above.
                            switch (reg_read)
                            {
                                case 0x0B: //0x0B
                                    flags();
                                    break;
                                case 0x00: //0x0
                                    {
                                        textBox_reg00_lm3642.Text = reg_data;
                                    }
                                    break;
                            } // end of switch

                            break;

                        case GPIO_Status.GPIO_ReadStates:
                            GPIO_Packet_StatesRead GPIOPkt = (GPIO_Packet_StatesRead)Base_Obj;

                            // Each pin appends one character rather than replacing the text, so
                            // repeated reads build a history string per pin. Any state other than
                            // LOGIC_LOW is shown as "1".
                            if (GPIOPkt.GPIO0 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO0.AppendText("0"); } else { textBoxGPIO0.AppendText("1"); }
                            if (GPIOPkt.GPIO1 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO1.AppendText("0"); } else { textBoxGPIO1.AppendText("1"); }
                            if (GPIOPkt.GPIO2 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO2.AppendText("0"); } else { textBoxGPIO2.AppendText("1"); }
                            if (GPIOPkt.GPIO3 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO3.AppendText("0"); } else { textBoxGPIO3.AppendText("1"); }
                            if (GPIOPkt.GPIO4 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO4.AppendText("0"); } else { textBoxGPIO4.AppendText("1"); }
                            if (GPIOPkt.GPIO5 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO5.AppendText("0"); } else { textBoxGPIO5.AppendText("1"); }
                            if (GPIOPkt.GPIO6 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO6.AppendText("0"); } else { textBoxGPIO6.AppendText("1"); }
                            if (GPIOPkt.GPIO7 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO7.AppendText("0"); } else { textBoxGPIO7.AppendText("1"); }
                            if (GPIOPkt.GPIO8 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO8.AppendText("0"); } else { textBoxGPIO8.AppendText("1"); }
                            if (GPIOPkt.GPIO9 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO9.AppendText("0"); } else { textBoxGPIO9.AppendText("1"); }
                            if (GPIOPkt.GPIO10 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO10.AppendText("0"); } else { textBoxGPIO10.AppendText("1"); }
                            if (GPIOPkt.GPIO11 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO11.AppendText("0"); } else { textBoxGPIO11.AppendText("1"); }
                            if (GPIOPkt.GPIO12 == GPIO_InPinState.GPIO_PIN_LOGIC_LOW) { textBoxGPIO12.AppendText("0"); } else { textBoxGPIO12.AppendText("1"); }
 
                           break;

                        case SPI_Status.SPI_ReadCharacters:
                            SPI_Packet_CharactersRead SPIPkt = (SPI_Packet_CharactersRead)Base_Obj;

                            string c = "";
                            // Same hex line format as the I2C case, without any register handling.
                            for (int i = 0; i < SPIPkt.ReadBytes.Length; i++)
                            {
                                c = c + SPIPkt.ReadBytes[i].ToString("X2") + " ";
                            }
                            c += "\r\n";
                            textBox_SPI_CharactersRead.AppendText(c);

                            break;

                        case MISC_Status.MISC_ReadFirmwareVersion:
                            FirmwareVersion_Read Packet = (FirmwareVersion_Read)Base_Obj;
                            label_FirmwareVersion.Text = Packet.Firmware_VersionA.ToString() + "."
                                    + Packet.Firmware_VersionB.ToString() + "."
                                    + Packet.Firmware_VersionC.ToString() + "."
                                    + Packet.Firmware_VersionD.ToString();
                            break;

                        case MSP430_Status.MSP430_ReadWord:
                            MSP430_WordRead Packet2 = (MSP430_WordRead)Base_Obj;
                            // "X4" pads to at least four hex digits, e.g. a value of 0x1F shows as
                            // "001F".
                            label_MSP430_WordReadValue.Text = Packet2.Value.ToString("X4");
                            break;

                        case MSP430_Status.MSP430_ReadByte:
                            MSP430_ByteRead Packet3 = (MSP430_ByteRead)Base_Obj;
                            // "X2" pads to at least two hex digits, e.g. 0x5 shows as "05".
                            label_MSP430_ByteReadValue.Text = Packet3.Value.ToString("X2");
                            break;

                        case UART_Status.UART_ReadCharacters:
                            UART_Packet_CharactersRead Packet4 = (UART_Packet_CharactersRead)Base_Obj;

                            string d = "";
                            for (int i = 0; i < Packet4.ReadBytes.Length; i++)
                            {
                                d = d + Packet4.ReadBytes[i].ToString("X2") + " ";
                            }
                            d += "\r\n";
                            textBox_UART_CharactersRead.AppendText(d);

                            break;
                        case USB2ANY_Status.USB2ANY_POWER_READ_STATUS:
                            Power_ReadStatus Packet5 = (Power_ReadStatus)Base_Obj;
                            // Only the GOOD status shows "Good"; every other status value on
                            // either rail shows "Fault".
                            if (Packet5.Status_3V3 == Status_3V3.MCP1825_3V_3_STATUS_GOOD)
                            {
                                label_Power_3V3.Text = "Good";
                            }
                            else
                            {
                                label_Power_3V3.Text = "Fault";
                            }
                            if (Packet5.Status_5V0 == Status_5V0.MCP1825_5V_0_STATUS_GOOD)
                            {
                                label_Power_5V0.Text = "Good";
                            }
                            else
                            {
                                label_Power_5V0.Text = "Fault";
                            }
                            break;

                        case ADC_Status.ADC_ConvertAndRead:
                            ADC_ConvertAndRead Packet6 = (ADC_ConvertAndRead)Base_Obj;
                            // "X3" pads the raw counts to three hex digits, e.g. 1023 shows as
                            // "3FF" and 10 as "00A".
                            textBox_ADC0_HEX.Text = Packet6.ADC0_DEC.ToString("X3");
                            textBox_ADC1_HEX.Text = Packet6.ADC1_DEC.ToString("X3");
                            textBox_ADC2_HEX.Text = Packet6.ADC2_DEC.ToString("X3");
                            textBox_ADC3_HEX.Text = Packet6.ADC3_DEC.ToString("X3");
                            // When VREF is ADC_VREF_MCP4725_VDD the voltage boxes show "---"
                            // instead of the float values. Otherwise each shows three decimals
                            // plus "V", e.g. 0.75 gives "0.750V".
                            if (Packet6.VREF == ADC_VREF.ADC_VREF_MCP4725_VDD)
                            {
                                textBox_ADC0_FLT.Text = "---"; textBox_ADC1_FLT.Text = "---"; textBox_ADC2_FLT.Text = "---"; textBox_ADC3_FLT.Text = "---";
                            }
                            else
                            {
                                textBox_ADC0_FLT.Text = Packet6.ADC0_FLT.ToString("f3") + "V";
                                textBox_ADC1_FLT.Text = Packet6.ADC1_FLT.ToString("f3") + "V";
                                textBox_ADC2_FLT.Text = Packet6.ADC2_FLT.ToString("f3") + "V";
                                textBox_ADC3_FLT.Text = Packet6.ADC3_FLT.ToString("f3") + "V";
                            }
                            break;

                        case FEC_Status.FEC_CountAndRead:
                            FEC_Packet_CoundAndRead FEC_Packet = (FEC_Packet_CoundAndRead)Base_Obj;
                            // "n0" adds group separators with no decimals, e.g. 12345 shows as
                            // "12,345" under a culture that uses commas.
                            textBox_FEC0_Count.Text = FEC_Packet.FEC0_Count.ToString("n0");
                            // The custom format "0,0.00" groups thousands and keeps at least two
                            // integer digits, e.g. 125000 gives "125,000.00" and 5 gives "05.00".
                            textBox_FEC0_Frequency.Text = String.Format("{0:0,0.00}", FEC_Packet.FEC0_Frequency);
                            textBox_FEC0_Flag.Text = FEC_Packet.FEC0_Flag.ToString();
                            // NOT_RESET paints the flag box white on red. The else branch restores
                            // the system colours, so a box that was red from an earlier packet
                            // returns to normal once its flag clears. The same pattern repeats for
                            // channels 1 to 3.
                            if (FEC_Packet.FEC0_Flag == FEC_Flag.FEC_FLAG_NOT_RESET)
                            {
                                textBox_FEC0_Flag.ForeColor = Color.White; textBox_FEC0_Flag.BackColor = Color.Red;
                            }
                            else
                            {
                                textBox_FEC0_Flag.ForeColor = SystemColors.ControlText; textBox_FEC0_Flag.BackColor = SystemColors.Window;
                            }
                            textBox_FEC1_Count.Text = FEC_Packet.FEC1_Count.ToString("n0");
                            textBox_FEC1_Frequency.Text = String.Format("{0:0,0.00}", FEC_Packet.FEC1_Frequency);
                            textBox_FEC1_Flag.Text = FEC_Packet.FEC1_Flag.ToString();
                            if (FEC_Packet.FEC1_Flag == FEC_Flag.FEC_FLAG_NOT_RESET)
                            {
                                textBox_FEC1_Flag.ForeColor = Color.White; textBox_FEC1_Flag.BackColor = Color.Red;
                            }
                            else
                            {
                                textBox_FEC1_Flag.ForeColor = SystemColors.ControlText; textBox_FEC1_Flag.BackColor = SystemColors.Window;
                            }
                            textBox_FEC2_Count.Text = FEC_Packet.FEC2_Count.ToString("n0");
                            textBox_FEC2_Frequency.Text = String.Format("{0:0,0.00}", FEC_Packet.FEC2_Frequency);
                            textBox_FEC2_Flag.Text = FEC_Packet.FEC2_Flag.ToString();
                            if (FEC_Packet.FEC2_Flag == FEC_Flag.FEC_FLAG_NOT_RESET)
                            {
                                textBox_FEC2_Flag.ForeColor = Color.White; textBox_FEC2_Flag.BackColor = Color.Red;
                            }
                            else
                            {
                                textBox_FEC2_Flag.ForeColor = SystemColors.ControlText; textBox_FEC2_Flag.BackColor = SystemColors.Window;
                            }
                            textBox_FEC3_Count.Text = FEC_Packet.FEC3_Count.ToString("n0");
                            textBox_FEC3_Frequency.Text = String.Format("{0:0,0.00}", FEC_Packet.FEC3_Frequency);
                            textBox_FEC3_Flag.Text = FEC_Packet.FEC3_Flag.ToString();
                            if (FEC_Packet.FEC3_Flag == FEC_Flag.FEC_FLAG_NOT_RESET)
                            {
                                textBox_FEC3_Flag.ForeColor = Color.White; textBox_FEC3_Flag.BackColor = Color.Red;
                            }
                            else
                            {
                                textBox_FEC3_Flag.ForeColor = SystemColors.ControlText; textBox_FEC3_Flag.BackColor = SystemColors.Window;
                            }
                            break;

                        case INT_Status.SIGNAL_INTERRUPT_RECEIVED:
                            Interrupt_Received_Packet Packet7 = (Interrupt_Received_Packet)Base_Obj;
                            // The enum value is appended as its integer with no separator, so
                            // successive interrupts run together, e.g. 2 then 3 give "23".
                            string e = ((int)Packet7.Interrupt_Which_One).ToString();
                            textBox_INT_Received.AppendText(e);
                            break;

                        case MISC_Status.Factory_Get_Version:
                            FirmwareVersion_Read Packet8 = (FirmwareVersion_Read)Base_Obj;
                            textBox_MFG_Firmware.Text = Packet8.Firmware_VersionA.ToString() + "."
                                    + Packet8.Firmware_VersionB.ToString() + "."
                                    + Packet8.Firmware_VersionC.ToString() + "."
                                    + Packet8.Firmware_VersionD.ToString();
                            if (Packet8.Firmware_VersionA != 0 || Packet8.Firmware_VersionB != 0
                                || Packet8.Firmware_VersionC != 0 || Packet8.Firmware_VersionD != 0)
                            {
                                MFG_FirmwareVersion_OK = true;
                            }
                            break;
                        
                        case ADC_Status.Factory_SetADC_DAC:
                            ADC_ConvertAndRead Packet9 = (ADC_ConvertAndRead)Base_Obj;
                            // Both ADC0 and ADC1 must lie strictly between 0.700 and 0.800. A
                            // reading of exactly 0.700 or 0.800 fails, as does 0.75 on one channel
                            // with 0.81 on the other. Only the true state is ever written here.
                            if (Packet9.ADC0_FLT < 0.800 && Packet9.ADC0_FLT > 0.700
                                && Packet9.ADC1_FLT < 0.800 && Packet9.ADC1_FLT > 0.700)
                            {
                                MFG_ADC_DAC_OK = true;
                            }
                            break;
                        
                        case FEC_Status.Factory_TestPWM:
                            FEC_Packet_CoundAndRead Packetx = (FEC_Packet_CoundAndRead)Base_Obj;
                            // Only channel 0 is checked, against an open window: 125000 passes,
                            // while 124000 and 126000 do not. As with the other factory checks, a
                            // failing packet does not clear the flag.
                            if (Packetx.FEC0_Frequency > 124000 && Packetx.FEC0_Frequency < 126000)
                            {
                                MFG_PWM_OK = true;
                            }
                            break;
                    } // end of switch
                }); // end of Invoke
            } // end of unsafe
        } // end of function
    } // end of class
} // end of namespace
