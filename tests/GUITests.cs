using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EVTARIX.obvoDex.EVM;
using Xunit;

public class GUITests : IDisposable
{
    /// <summary>
    /// Each line is a key and then its words. The i2c lines start with slave and register, and the
    /// msp430 line starts with its first address.
    /// </summary>
    const string Board = @"i2c 63 00 1A
i2c 63 0B 12
gpio 1 0 1 1 0 0 0 0 1 0 0 0 1
spi 41 42 43
uart 48 69
firmware 2 1 0 7
msp430 F000 34 12 AB
power 0 1
adc 1 1228 1229 2048 4095
fec_gate 100
fec0 12500 1
fec1 1000 0
fec2 0 0
fec3 25 0
";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own board path.
    /// </summary>
    readonly string path = Path.GetTempFileName();
    GUI gui;

    // Writes the board file (none for null) and shows the program's window on it.
    void Start(string board)
    {
        // With no file, Find returns null, so Open fails and the form reports that it is not
        // connected.
        if (board == null) File.Delete(path); else File.WriteAllText(path, board);
        // Set for the whole process and read in Open, which runs from the form's Load event when
        // Show is called.
        Environment.SetEnvironmentVariable("USB2ANY_BOARD", path);
        gui = new GUI();
        gui.Show();
    }

    public void Dispose()
    {
        gui.Dispose();
        File.Delete(path);
    }

    /// <summary>
    /// The designer's controls are private instance fields, so they are reached by name through
    /// reflection.
    /// </summary>
    T Field<T>(string name) => (T)typeof(GUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gui);
    string Text(string name) => Field<Control>(name).Text;

    void Click(string tab, string button)
    {
        // PerformClick raises Click only for a button that can be selected, so its tab is shown
        // first.
        Field<TabControl>("tabControl1").SelectedTab = Field<TabPage>(tab);
        Field<Button>(button).PerformClick();
    }

    // Pumps messages until done or a few seconds pass.
    static bool Until(Func<bool> done)
    {
        // Replies arrive on the adapter's background thread, so messages are pumped to let any
        // work marshalled with Invoke run on this thread.
        for (var end = DateTime.Now.AddSeconds(3); !done() && DateTime.Now < end; Thread.Sleep(5)) Application.DoEvents();
        return done();
    }

    string Read(string tab, string button, string shown)
    {
        Click(tab, button);
        // Empty text (boxes) and "-" (value labels) are the states before any reply.
        Assert.True(Until(() => Text(shown) != "" && Text(shown) != "-"), shown + " shows no reply");
        return Text(shown);
    }

    [Fact]
    public void Start_opens_the_window_connected_to_the_adapter()
    {
        Start(Board);
        Assert.True(gui.Visible);
        Assert.Equal("Connected", Text("label_Status"));
        Assert.Equal(3, Field<TabControl>("tabControl1").TabPages.Count);
    }

    [Fact]
    public void Start_without_a_board_stays_up_and_says_not_connected()
    {
        Start(null);
        Assert.True(gui.Visible);
        Assert.StartsWith("Not connected", Text("label_Status"));
    }

    [Fact]
    public void Interrupts_sent_on_open_are_appended_by_number()
    {
        // Open sends one interrupt frame for each source, here 1 and then 2.
        Start(Board + "interrupts 1 2\n");
        Assert.True(Until(() => Text("textBox_INT_Received") == "12"), Text("textBox_INT_Received"));
    }

    [Fact]
    public void GPIO_read_adds_each_pin_level()
    {
        Start(Board);
        Read("tabPage_Main", "button_GPIO_Read", "textBoxGPIO12");
        Assert.Equal("1011000010001", string.Concat(Enumerable.Range(0, 13).Select(n => Text("textBoxGPIO" + n))));
    }

    [Fact]
    public void SPI_and_UART_characters_show_as_hex_lines()
    {
        Start(Board);
        Assert.Equal("41 42 43 \r\n", Read("tabPage_Main", "button_SPI_Read", "textBox_SPI_CharactersRead"));
        Assert.Equal("48 69 \r\n", Read("tabPage_Main", "button_UART_Read", "textBox_UART_CharactersRead"));
    }

    [Fact]
    public void Firmware_version_shows_dotted()
    {
        Start(Board);
        Assert.Equal("2.1.0.7", Read("tabPage_Main", "button_FirmwareVersion_Read", "label_FirmwareVersion"));
    }

    [Fact]
    public void MSP430_word_and_byte_read_at_the_typed_address()
    {
        Start(Board);
        Field<TextBox>("textBox_MSP430_Address").Text = "F000";
        // The word is little-endian from F000, so bytes 34 and 12 give 0x1234. The lowercase f002
        // also parses as hex and reads AB.
        Assert.Equal("1234", Read("tabPage_Main", "button_MSP430_ReadWord", "label_MSP430_WordReadValue"));
        Field<TextBox>("textBox_MSP430_Address").Text = "f002";
        Assert.Equal("AB", Read("tabPage_Main", "button_MSP430_ReadByte", "label_MSP430_ByteReadValue"));
    }

    [Fact]
    public void Power_status_judges_each_rail_on_its_own()
    {
        Start(Board);
        // The power line holds 0 then 1, so 3.3 V is good and 5 V is at fault.
        Assert.Equal("Fault", Read("tabPage_Main", "button_Power_Read", "label_Power_5V0"));
        Assert.Equal("Good", Text("label_Power_3V3"));
    }

    [Theory]
    [InlineData("adc 1", "4CC 0.750V 4CD 0.750V 800 1.250V FFF 2.500V")]
    [InlineData("adc 0", "4CC --- 4CD --- 800 --- FFF ---")]
    public void ADC_shows_counts_and_volts_or_dashes_with_VDD_reference(string reference, string shown)
    {
        // Reference 1 is the internal 2.5 V. For example, 1228 × 2.5 / 4095 ≈ 0.750 V, and 1228 is
        // 4CC in hex.
        Start(Board.Replace("adc 1", reference));
        Read("tabPage_Main", "button_ADC_Read", "textBox_ADC3_FLT");
        Assert.Equal(shown, string.Join(" ", Enumerable.Range(0, 4).SelectMany(n => new[] { Text("textBox_ADC" + n + "_HEX"), Text("textBox_ADC" + n + "_FLT") })));
    }

    [Fact]
    public void FEC_shows_count_frequency_and_flag_red_until_reset()
    {
        Start(Board);
        Assert.Equal("12,500", Read("tabPage_Main", "button_FEC_Read", "textBox_FEC0_Count"));
        // The gate is 100 ms, so frequency is count × 1000 / 100. For example, 12500 gives
        // 125,000.
        Assert.Equal("125,000.00 10,000.00 00.00 250.00", string.Join(" ", Enumerable.Range(0, 4).Select(n => Text("textBox_FEC" + n + "_Frequency"))));
        var flag = Field<TextBox>("textBox_FEC0_Flag");
        Assert.Equal(new object[] { "FEC_FLAG_NOT_RESET", Color.White, Color.Red }, new object[] { flag.Text, flag.ForeColor, flag.BackColor });
        // Flag 1 is NOT_RESET. Writing 0 makes the next reply reset the flag, and its colours
        // return to the defaults.
        File.WriteAllText(path, Board.Replace("fec0 12500 1", "fec0 12500 0"));
        Click("tabPage_Main", "button_FEC_Read");
        Assert.True(Until(() => flag.Text == "FEC_FLAG_RESET"));
        Assert.Equal(new[] { SystemColors.ControlText, SystemColors.Window }, new[] { flag.ForeColor, flag.BackColor });
    }

    [Fact]
    public void LM3642_flags_register_read_names_the_set_flags()
    {
        Start(Board);
        Field<TextBox>("textBox_i2c_lm3642").Text = "0b";
        // Register 0x0B holds 0x12, which has bits 1 and 4 set, naming the second and fifth flags.
        Assert.Equal("Thermal Shutdown, UVLO", Read("tabPage_LM3642", "button_read_lm3642", "textBox_Flags"));
        Assert.Equal(new[] { "12 \r\n", "0B", "12" }, new[] { Text("textBox_I2C_BytesRead"), Text("textBox_i2c_lm3642"), Text("textBox_read_lm3642") });
    }

    [Fact]
    public void LM3642_register_0_is_copied_and_a_missing_register_changes_no_value()
    {
        Start(Board);
        Field<TextBox>("textBox_i2c_lm3642").Text = "00";
        Assert.Equal("1A", Read("tabPage_LM3642", "button_read_lm3642", "textBox_reg00_lm3642"));
        Field<TextBox>("textBox_i2c_lm3642").Text = "05";
        Click("tabPage_LM3642", "button_read_lm3642");
        // Register 05 has no line, so Memory stops at the gap and returns no bytes. The log gets
        // only an empty line, and neither value box changes.
        Assert.True(Until(() => Text("textBox_I2C_BytesRead") == "1A \r\n\r\n"), Text("textBox_I2C_BytesRead"));
        Assert.Equal(new[] { "05", "1A", "1A" }, new[] { Text("textBox_i2c_lm3642"), Text("textBox_read_lm3642"), Text("textBox_reg00_lm3642") });
    }

    [Theory]
    [InlineData("tabPage_Main", "textBox_MSP430_Address", "button_MSP430_ReadWord", "label_MSP430_WordReadValue")]
    [InlineData("tabPage_LM3642", "textBox_i2c_lm3642", "button_read_lm3642", "textBox_I2C_BytesRead")]
    public void An_address_that_is_not_hex_sends_nothing(string tab, string box, string button, string shown)
    {
        Start(Board);
        string before = Text(shown);
        Field<TextBox>(box).Text = "0G";
        Click(tab, button);
        // The address is refused before anything is sent, so this waits out the full timeout.
        Until(() => Text(shown) != before);
        Assert.Equal(before, Text(shown));
        Assert.Equal("Not a hex address: 0G", Text("label_Status"));
    }

    [Theory]
    [InlineData("firmware 2 1 0 7", "firmware 0 0 0 0", "label_MFG_Firmware_Result")]
    [InlineData("adc 1 1228", "adc 1 1311", "label_MFG_ADC_DAC_Result")]
    [InlineData("fec0 12500", "fec0 12600", "label_MFG_PWM_Result")]
    public void Factory_self_test_passes_a_good_board_and_fails_only_the_broken_check_on_a_second_run(string good, string broken, string failed)
    {
        string[] results = { "label_MFG_Firmware_Result", "label_MFG_ADC_DAC_Result", "label_MFG_PWM_Result" };
        Start(Board);
        // The click handler itself waits up to a second for all three checks, so its results can
        // be read straight away.
        Click("tabPage_Factory", "button_MFG_Run");
        Assert.Equal(new[] { "2.1.0.7", "PASS", "PASS", "PASS" }, new[] { Text("textBox_MFG_Firmware") }.Concat(results.Select(Text)));
        // Only the value the theory names is changed, so only that one check should fail.
        File.WriteAllText(path, Board.Replace(good, broken));
        Click("tabPage_Factory", "button_MFG_Run");
        Assert.Equal(results.Select(r => r == failed ? "FAIL" : "PASS"), results.Select(Text));
    }
}
