/*
 * Edits a device's settings as an 82-word image in stm_flash, and moves that image to a text file,
 * to the device and back through an ELM327-style adapter on a serial port. Control handlers set
 * byte fields; Calc_for_send packs them and the text boxes into stm_flash and a comma-separated
 * string, and WriteData sends one word per request. read_1 to read_5 fill stm_flash from the
 * device's replies, and discrept_fromstring_tosetup unpacks it into the controls, whose handlers
 * set the fields again. SET_COMports must prepare the adapter before any read or write; control
 * values are also saved to a state file and restored on load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Configurator
    {
    public partial class MainWindow : Window
        {
        /// <summary>
        /// Inclusive [min, max] pairs keyed by TextBox name. HookValidation looks each name up with
        /// FindName and skips names that have no box; it also adds percent0 to percent50 (0..255)
        /// and startV (500..600) at startup. These limits bound what the packing in Calc_for_send
        /// sees: ahvvb and ahvvb2 at 400 each give word 0 = 800 * 35 = 28000, which still fits the
        /// four hex digits WriteData sends per word.
        /// </summary>
        private static readonly Dictionary<string, int[]> FieldLimits =
            new Dictionary<string, int[]>
            {
                { "ahvvb",   new[] { 0,    400 } },
                { "ahvvb2",  new[] { 0,    400 } },
                { "pwr",     new[] { 10,   254 } },
                { "Dis",     new[] { 10,   254 } },
                { "Powplues",new[] { 0,    100 } },
                { "plues100",new[] { 0,    100 } },
                { "plues80", new[] { 0,    100 } },
                { "cellminother", new[] { 2000, 3200 } },
                { "park_t",  new[] { -9,   18 } },
                { "plugin_t",new[] { -9,   18 } },
                { "heterWt", new[] { 100,  3000 } },
                { "pwr_4wd", new[] { 100,  200 } },
                { "recup_4wd", new[] { 0, 100 } },
                { "SOH",     new[] { 10,   150 } },
                { "HX",      new[] { 10,   200 } },
                { "Qcs",     new[] { 0, 10000 } },
                { "L1L2s",   new[] { 0, 10000 } },
                { "FCH",     new[] { 5,    150 } },
            };
        // помощь
        private byte help;
        // настройка МНП
        private byte vvb1 = 0;
        /// <summary>
        /// With vvb1 above, these hold the first battery's 3-bit codes: Calc_for_send packs vvb1
        /// into bits 0-2 of word 1, cur1 into bits 3-5, temp1 into bits 6-8 and cells1 into bits
        /// 9-11, so each must stay below 8 or it spills into its neighbour. tempcor1 goes whole
        /// into word 10 as a code from 20 to 30, where 25 means no correction.
        /// </summary>
        private byte cur1 = 0;
        private byte temp1 = 0;
        private byte cells1 = 0;
        private byte tempcor1;
        // настройки ВВБ2
        private byte vvb2 = 0;
        /// <summary>
        /// Second battery codes, packed into word 2 with the same bit layout as word 1. When vvb2
        /// is 0, Calc_for_send leaves word 2 at 0 whatever cur2, temp2 and cells2 hold. tempcor2
        /// goes into word 14.
        /// </summary>
        private byte cur2 = 0;
        private byte temp2 = 0;
        private byte cells2 = 0;
        private byte tempcor2;
        // тесты
        private byte isol = 0;
        // верхний порог ячейки
        private byte cellUp = 0;
        // нижний порог ячейки
        private byte cellDown = 0;
        // зарядить до
        private byte ch80to = 0;
        // настройка 0 - CAN, 2 0-5B
        private byte potADC = 0;
        /// <summary>
        /// revers_cur333 and supereco are 0/1 flags for bits 4 and 2 of word 12; the other flag
        /// fields below are placed bit by bit into words 7, 12, 22 and 29 by Calc_for_send, and
        /// each must stay 0 or 1 so its shift lands in a single bit.
        /// </summary>
        private byte revers_cur333 = 0;
        private byte supereco = 0;
        // поправка на параллекльность итд
        private byte BIC_set = 0;
        // настройка ограничения мощности по SOH штатным способом
        private byte stopsoh = 0;
        // настройка ограничения рекуперации по HX штатным способом
        private byte stophx = 0;
        // настройка вывода вместо С (ватт) D(levsup), E(nissan)
        private byte pow_dush = 0;
        // настройка отключения рекуперации
        private byte stoprecup = 0;
        // настройка  отключения рекуперации при температуре < 15 градусов
        private byte slowrecup = 0;
        // настройка отключения подогрева
        private byte heteron = 0;
        // настройка постоянного включения насоса
        private byte stopshimheret = 0;
        // настройка удаления штатного алгоритма включения подогрева, только внутреннего! ибо если внешний подогрев то будет подказка вам 
        private byte stoporiheter = 0;
        // настройка подогрева на стоянке
        private byte pasiveheter = 0;
        // вывод значения мощности передней и задней оси, если установлен полный привод
        private byte rearmotor = 0;
        // задний мотор EM61
        private byte em61zeo = 0;
        
        // для отправки в устройство
        private string setupsetingString = null;
        //склад для порта
        private int[] stm_flash = new int[900];
        // Данные для COM-порта
        private string[] ports;
        int popitki_flash = 3;
        /// <summary>
        /// Static, so the port is shared by every MainWindow instance. It is null until
        /// SET_COMports opens it and again after DIS_COMports, and writeELM refuses to send while
        /// it is null or closed.
        /// </summary>
        private static SerialPort _serialPort;
        // Переменные для чтения данных
        Thread readThread;
        /// <summary>
        /// Reply buffer of writeELM; it is set to null before each send and grown one character at
        /// a time, so it stays null when no byte arrives.
        /// </summary>
        private string rxmessage;
        /// <summary>
        /// 1 while the 'other' minimum cell voltage is chosen; Calc_for_send then recomputes
        /// cellDown from the cellminother box instead of using the fixed 80 or 100.
        /// </summary>
        byte customcelldw = 0;
        // стандартный маршрут файлу с настройками
        string seting_fileneme = "c:\\canbrige\\stm\\seting\\seting.txt";
        /// <summary>
        /// Holds the first line of the settings file while Button_Load_files parses it.
        /// </summary>
        string file_line = null;

        //мапы напряжений ячеек

        byte[] volt_percent24 = {100, 124, 134, 144, 154, 160, 162, 163, 165, 167, 169, 170, 171, 172,
        173, 174, 175, 176, 177, 178, 179, 182, 184, 186, 188, 190, 192, 194, 196, 198, 200, 201, 203, 204, 205, 206, 208, 209, 210, 211, 212, 214, 215,
        216, 217, 218, 220, 222, 226, 230, 238};

        /// <summary>
        /// Preset curves: each table is copied by index 0 through 50 into volt_percent by its radio
        /// handler, which also sets diagram_num to the code written into word 27.
        /// </summary>
        byte[] volt_percent30 = {
            118, 120, 122, 124, 125, 127, 129, 130, 132, 134, 135, 137, 139, 140, 142, 144, 145, 146, 148, 149,
            150, 151, 152, 153, 154, 156, 158, 160, 162, 164, 168, 172, 176, 180, 184, 188, 190, 194, 198, 202, 206, 210, 214, 218, 222, 226, 230, 234, 238, 242, 244
        };
        byte[] volt_percent40 = {
            106, 110, 112, 116, 118, 120, 122, 126, 128, 130, 132, 134, 136, 138, 140, 142, 144, 146, 148, 150, 152, 154, 156, 158, 160,
            162, 164, 166, 170, 172, 174, 176, 180, 184, 188, 192, 196, 200, 204, 208, 212, 216, 220, 224, 228, 232, 236, 240, 244, 248, 250
        };
        byte[] volt_percent42lg = {
            81, 88, 95, 102, 106, 110, 114, 116, 118, 120, 124, 128, 130, 134, 136, 138, 140, 142, 144, 146, 147, 148, 150, 152, 154, 156,
            158, 160, 162, 166, 170, 174, 178, 182, 186, 190, 194, 198, 202, 206, 210, 214, 218, 222, 226, 230, 234, 238, 242, 246, 250 };
        byte[] volt_percent43lg = { 81, 88, 95, 102, 106, 110, 114, 116, 118, 120, 124, 128, 130, 134, 136, 138, 140, 142, 144, 146, 147, 148, 150, 152, 154, 156,
        158, 160, 162, 166, 170, 174, 178, 182, 186, 190, 194, 198, 202, 206, 210, 214, 218, 222, 226, 230, 234, 238, 244, 248, 255 };
        byte[] volt_percentcatl = { 50, 66, 78, 90, 94, 98, 102, 106, 110, 114, 118, 122, 126, 128, 132, 134, 136, 138, 140, 142, 144, 146, 148, 152, 154,
                   156, 160, 164, 168, 174, 178, 184, 188, 192, 194, 198, 202, 204, 208, 212, 218, 222, 226, 228, 230, 232, 234, 238, 242, 246, 250 };
        byte[] volt_percentcatl43 = { 70, 80, 90, 96, 99, 102, 110, 114, 118, 120, 123, 126, 128, 132, 134, 136, 138, 140, 142, 144, 146, 148, 150, 153, 154,
                   156, 158, 160, 162, 164, 168, 172, 176, 180, 184, 188, 190, 194, 198, 202, 206, 210, 214, 218, 222, 226, 230, 234, 238, 242, 255 };
        /// <summary>
        /// Working curve of 51 points, one per 2% step (0, 2, ... 100%). The preset handlers,
        /// diagram_read_custom and calk_alvolt overwrite it, and Calc_for_send packs it two points
        /// per word into words 50 to 75. The boxes percent0 to percent50 are its visible copy;
        /// calk_alvolt re-reads them before each use.
        /// </summary>
        byte[] volt_percent = {
           50, 66, 78, 90, 94, 98, 102, 106, 110, 114, 118, 122, 126, 128, 132, 134, 136, 138, 140, 142, 144, 146, 148, 152, 154,
156, 160, 164, 168, 174, 178, 184, 188, 192, 194, 198, 202, 204, 208, 212, 218, 222, 226, 228, 230, 232, 234, 238, 242, 246, 250
        };
        // серийный номер батареи
        byte[] bat_id = {  0x2a, 0x52, 0x55, 0x53, 0x53, 0x49, 0x41, 0x2a};

        /// <summary>
        /// When 1, discrept_fromstring_tosetup called with com 1 clears it and runs Read_COMports_f
        /// once more; Read_COMports sets it back to 1 before each user read, so the extra read
        /// happens at most once per read.
        /// </summary>
        byte second_read = 1;

        /// <summary>
        /// 1 while the custom curve is chosen; Calc_for_send then copies the percent boxes into
        /// volt_percent before packing.
        /// </summary>
        private byte diagramcustom = 0;
        /// <summary>
        /// Curve code written to word 27; discrept_fromstring_tosetup maps 0, 1, 3, 4, 10, 14, 20
        /// and 30 back to the matching curve buttons.
        /// </summary>
        private byte diagram_num = 0;

        public MainWindow()
            {
            // InitializeComponent creates the named controls, so FindName in HookValidation only
            // works after it. comPorts is bound before FilLComPorts fills it, so the box shows the
            // ports as they are added. Hooking the state events and loading saved state wait for
            // Loaded (see InitStatePersistence), because FindControls walks the visual tree, which
            // is built later.
            this.InitializeComponent();
            //набор портов
            comPortSelectBox.ItemsSource = comPorts;
            FilLComPorts();  //выбираем порты
            InitStatePersistence();
            HookValidation();
            }

        /* проверяет кривую: каждое следующее значение должно быть больше предыдущего
            rw - выбор текста сообщения: 1 - при записи, иначе - при чтении
        */
        private void test_diagram(byte rw)
            {
            // tm stays 1 only if the last point exceeds 200 and every point is strictly greater
            // than the one before it; for example 50, 66, 66 fails at the repeated 66, and a curve
            // ending at 200 fails even if it rises everywhere. The check reads volt_percent, not
            // the boxes.
            int tm = 1;
            if (volt_percent[50] > 200)
                {
                // Walks from index 50 down to 1, comparing each point with the one below; it does
                // not stop at the first failure, it only clears tm.
                for (int i = 50; i > 0; i--)
                    {
                    if (volt_percent[i] > volt_percent[i - 1]) { }
                    else
                    { tm = 0; }
                    }
                }
            else
                {
                tm = 0;
                }
            if (tm == 0)
                {
                // rw picks the text: 1 for the write path (Calc_for_send), anything else for the
                // read path, whose message asks the user to read again.
                if (rw == 1)
                    {
                    System.Windows.MessageBox.Show("Ошибка в кривой, следующее значение должно быть больше предыдущего, но первое должно быть больше 0, а последнее меньше 256", "ОШИБКА", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                else
                    {
                    System.Windows.MessageBox.Show("Попробуйте считать повторно! Ошибка в кривой, следующее значение должно быть больше предыдущего, но первое должно быть больше 0, а последнее меньше 256", "ОШИБКА", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

        /*  читаем данные кривой из полей программы*/
        private void diagram_read_custom()
            {

            // Each box is parsed as a 16-bit number and then cut to a byte, so 300 would become 44
            // (300 - 256); HookValidation keeps these boxes at 255 or below. An empty or
            // non-numeric box throws FormatException, leaving the points before it updated and the
            // rest unchanged; Calc_for_send and calk_alvolt catch and log it.
            volt_percent[0] = (byte)Convert.ToUInt16(percent0.Text);
            volt_percent[1] = (byte)Convert.ToUInt16(percent1.Text);
            volt_percent[2] = (byte)Convert.ToUInt16(percent2.Text);
            volt_percent[3] = (byte)Convert.ToUInt16(percent3.Text);
            volt_percent[4] = (byte)Convert.ToUInt16(percent4.Text);
            volt_percent[5] = (byte)Convert.ToUInt16(percent5.Text);
            volt_percent[6] = (byte)Convert.ToUInt16(percent6.Text);
            volt_percent[7] = (byte)Convert.ToUInt16(percent7.Text);
            volt_percent[8] = (byte)Convert.ToUInt16(percent8.Text);
            volt_percent[9] = (byte)Convert.ToUInt16(percent9.Text);
            volt_percent[10] = (byte)Convert.ToUInt16(percent10.Text);
            volt_percent[11] = (byte)Convert.ToUInt16(percent11.Text);
            volt_percent[12] = (byte)Convert.ToUInt16(percent12.Text);
            volt_percent[13] = (byte)Convert.ToUInt16(percent13.Text);
            volt_percent[14] = (byte)Convert.ToUInt16(percent14.Text);
            volt_percent[15] = (byte)Convert.ToUInt16(percent15.Text);
            volt_percent[16] = (byte)Convert.ToUInt16(percent16.Text);
            volt_percent[17] = (byte)Convert.ToUInt16(percent17.Text);
            volt_percent[18] = (byte)Convert.ToUInt16(percent18.Text);
            volt_percent[19] = (byte)Convert.ToUInt16(percent19.Text);
            volt_percent[20] = (byte)Convert.ToUInt16(percent20.Text);
            volt_percent[21] = (byte)Convert.ToUInt16(percent21.Text);
            volt_percent[22] = (byte)Convert.ToUInt16(percent22.Text);
            volt_percent[23] = (byte)Convert.ToUInt16(percent23.Text);
            volt_percent[24] = (byte)Convert.ToUInt16(percent24.Text);
            volt_percent[25] = (byte)Convert.ToUInt16(percent25.Text);
            volt_percent[26] = (byte)Convert.ToUInt16(percent26.Text);
            volt_percent[27] = (byte)Convert.ToUInt16(percent27.Text);
            volt_percent[28] = (byte)Convert.ToUInt16(percent28.Text);
            volt_percent[29] = (byte)Convert.ToUInt16(percent29.Text);
            volt_percent[30] = (byte)Convert.ToUInt16(percent30.Text);
            volt_percent[31] = (byte)Convert.ToUInt16(percent31.Text);
            volt_percent[32] = (byte)Convert.ToUInt16(percent32.Text);
            volt_percent[33] = (byte)Convert.ToUInt16(percent33.Text);
            volt_percent[34] = (byte)Convert.ToUInt16(percent34.Text);
            volt_percent[35] = (byte)Convert.ToUInt16(percent35.Text);
            volt_percent[36] = (byte)Convert.ToUInt16(percent36.Text);
            volt_percent[37] = (byte)Convert.ToUInt16(percent37.Text);
            volt_percent[38] = (byte)Convert.ToUInt16(percent38.Text);
            volt_percent[39] = (byte)Convert.ToUInt16(percent39.Text);
            volt_percent[40] = (byte)Convert.ToUInt16(percent40.Text);
            volt_percent[41] = (byte)Convert.ToUInt16(percent41.Text);
            volt_percent[42] = (byte)Convert.ToUInt16(percent42.Text);
            volt_percent[43] = (byte)Convert.ToUInt16(percent43.Text);
            volt_percent[44] = (byte)Convert.ToUInt16(percent44.Text);
            volt_percent[45] = (byte)Convert.ToUInt16(percent45.Text);
            volt_percent[46] = (byte)Convert.ToUInt16(percent46.Text);
            volt_percent[47] = (byte)Convert.ToUInt16(percent47.Text);
            volt_percent[48] = (byte)Convert.ToUInt16(percent48.Text);
            volt_percent[49] = (byte)Convert.ToUInt16(percent49.Text);
            volt_percent[50] = (byte)Convert.ToUInt16(percent50.Text);
            }

        private void LogMsg(string msg)
            {
                // Appends one line to the log box and scrolls to it. It touches a WPF control, so
                // callers need to be on the UI thread.
                LogBox.Text += msg + "\n";
                LogBox.ScrollToEnd();
            }

        /*подготовкла данных для отправки в устройство*/
        private void Calc_for_send()
            {
            // Builds the 82-word settings image in stm_flash from the boxes and backing fields,
            // then the comma-separated text that Save writes. A parse error, such as an empty
            // box, stops the method at that word.
            // The error is logged and rethrown, so callers neither send nor save a partial image.
            try
                {
                ulong napalSum;
                uint napalVVB1, napalVVB2, procentVVB1;

                // Both capacities must parse; an empty box throws here, before any word of
                // stm_flash changes.
                napalVVB1 = Convert.ToUInt16(ahvvb.Text);
                napalVVB2 = Convert.ToUInt16(ahvvb2.Text);

                napalSum = (napalVVB1 + napalVVB2);

                // Share of the first battery as a whole percent. If both boxes are 0 the sum is 0
                // and the division throws DivideByZeroException, which the catch logs and
                // rethrows. Example: 120 and 60 give sum 180 and 120 * 100 / 180 = 66.
                procentVVB1 = ((napalVVB1 * 100) / ((uint)napalSum));

                // Word 0 is the total capacity times 35: 180 gives 6300.
                // discrept_fromstring_tosetup splits it back with word 11: 6300 * 66 / 3500 = 118
                // and 6300 * 34 / 3500 = 61, so a 120/60 split returns as 118/61 after integer
                // division, while 180/0 returns exactly.
                stm_flash[0] = (int)napalSum * 35;

                stm_flash[1] = 0;

                // Packs four 3-bit codes; example vvb1 4, cur1 1, temp1 1, cells1 1 give 512 + 64
                // + 8 + 4 = 588. discrept_fromstring_tosetup reverses this with shifts of 0, 3, 6
                // and 9 and mask 7.
                stm_flash[1] = (cells1 << 9) |
                               (temp1 << 6) |
                               (cur1 << 3) |
                               vvb1;

                stm_flash[2] = 0;

                // With no second battery word 2 stays 0, so second-battery sensor codes left from
                // an earlier choice are not sent.
                if (vvb2 != 0)
                    {
                    stm_flash[2] = (cells2 << 9) |
                                   (temp2 << 6) |
                                   (cur2 << 3) |
                                   vvb2;
                    }

                stm_flash[3] = 14; // минимальное утсройство, не используется

                // максимальная мощность

                stm_flash[4] = Convert.ToUInt16(pwr.Text);

                // максимальная рекуперация

                stm_flash[5] = Convert.ToUInt16(Dis.Text);

                // начальное напряжение батареи

                stm_flash[6] = Convert.ToUInt16(startV.Text);

                stm_flash[7] = 0;

                // Word 7 carries only slowrecup, in bit 2; discrept_fromstring_tosetup tests the
                // same bit.
                stm_flash[7] = (byte)(stm_flash[7] |
                                       (slowrecup << 2));

                stm_flash[8] = 100; // поправка на температуру, не используется

                stm_flash[9] = 100; // поправка на заряд, не используется

                stm_flash[10] = tempcor1;

                stm_flash[11] = (int)procentVVB1;

                stm_flash[12] = 0;

                // Bit map of word 12: 0 potADC, 1 rearmotor, 2 supereco, 4 revers_cur333, 5
                // stoprecup, 6 stopsoh, 7 stophx; bit 3 is never set here.
                // discrept_fromstring_tosetup reads the same positions back into the checkboxes.
                stm_flash[12] = (byte)((stophx << 7) |
                                       (stopsoh << 6) |
                                       (stoprecup << 5) |
                                       (revers_cur333 << 4) |
                                       (supereco << 2) |
                                       (rearmotor << 1) |
                                       potADC);

                // increase Power Plues

                stm_flash[13] = Convert.ToUInt16(plues100.Text);

                stm_flash[14] = tempcor2;

                // types of isolation

                stm_flash[15] = isol;

                // up limit max cell volt

                stm_flash[16] = cellUp;

                // increase plues percent

                stm_flash[17] = Convert.ToUInt16(plues80.Text);

                // increase power power

                stm_flash[18] = Convert.ToUInt16(Powplues.Text);

                // max-min cells volt

                stm_flash[19] = Convert.ToUInt16(pwr_4wd.Text);
                // Stored in tens: the box value 100 becomes 10, and reading multiplies by 10
                // again, so the units digit is lost (105 returns as 100).
                stm_flash[19] = (byte)(stm_flash[19] / 10);

                // For the 'other' choice the box is re-read here, so edits made after the radio
                // button was checked still count. Values of 2000 and up store (value - 2000) / 10,
                // e.g. 2800 gives 80 and 3200 gives 120; anything lower is replaced by 800, which
                // also gives 80. discrept_fromstring_tosetup shows word 20 back as value * 10 +
                // 2000.
                if (customcelldw == 1)
                    {
                    uint cc = Convert.ToUInt16(cellminother.Text);
                    if (cc >= 2000)
                        {
                        cc -= 2000;
                        }
                    else
                        {
                        cc = 800;
                        }
                    cc /= 10;
                    cellDown = (byte)cc;
                    }
                // For the fixed choices cellDown holds 100 or 80, set by the radio handlers.
                stm_flash[20] = cellDown;

                // zaryd 80

                stm_flash[21] = ch80to;

                stm_flash[22] = 0;

                // Bit map of word 22: 0 heteron, 1 stopshimheret, 2 pasiveheter, 4 pow_dush, 5
                // stoporiheter, 6 em61zeo; bit 3 stays 0.
                stm_flash[22] = (byte)((em61zeo << 6) |
                                       (stoporiheter << 5) |
                                       (pow_dush << 4) |
                                       (pasiveheter << 2) |
                                       (stopshimheret << 1) |
                                       heteron);

                stm_flash[23] = Convert.ToInt16(park_t.Text);
                // Temperatures are stored with an offset of 10 so the allowed -9..18 fits in a
                // byte: -9 becomes 1 and 18 becomes 28. discrept_fromstring_tosetup subtracts the
                // 10 again.
                stm_flash[23] = (byte)(stm_flash[23] + 10);

                stm_flash[24] = Convert.ToInt16(plugin_t.Text);
                stm_flash[24] = (byte)(stm_flash[24] + 10);

                stm_flash[25] = Convert.ToUInt16(recup_4wd.Text);

                // FCH is cut to a byte; HookValidation keeps it between 5 and 150, so the cut does
                // not change it.
                stm_flash[26] = (byte)(Convert.ToUInt16(FCH.Text));

                stm_flash[27] = diagram_num;

                // Word 28 and words 30 to 49 are not set here, so they keep whatever a read or
                // file load put there; the saved file still carries them, and WriteData sends word
                // 28 but skips 30 to 49.
                stm_flash[29] = BIC_set;

                if (diagramcustom == 1)
                    {
                    diagram_read_custom();
                    }
                // Only warns: the curve is packed and sent even when the check fails.
                test_diagram(1);

                for (int i = 0; i < 25; i++)
                    {
                    // Packs two points per word, the even index in the high byte: i = 0 gives word
                    // 50 = point0 * 256 + point1, and i = 24 fills word 74 from points 48 and 49.
                    stm_flash[i + 50] = (volt_percent[i * 2] << 8) | volt_percent[i * 2 + 1];
                    }
                // The 51st point has no partner, so word 75 carries it in the high byte with 0xFF
                // below; discrept_fromstring_tosetup only uses the high byte of word 75.
                stm_flash[75] = (volt_percent[50] << 8) | 0xFF;

                string btxstring;
                // In custom mode the box text is used; otherwise the fixed ID is written, whatever
                // the box shows.
                if (batidmode != 0)
                    btxstring = BattIdBox.Text ?? "";
                else
                    btxstring = "*RUSSIA*";
                for (int i = 0; i < 8; i++)
                    {
                    // Always exactly eight bytes: shorter text is padded with spaces (0x20),
                    // longer text is cut after eight characters, and each char is cut to its low
                    // byte.
                    bat_id[i] = (i < btxstring.Length) ? (byte)btxstring[i] : (byte)0x20;
                    }

                // Two ID bytes per word, the earlier character high, in words 76 to 79;
                // discrept_fromstring_tosetup and read_3 use the same order.
                stm_flash[76] = (bat_id[0] << 8) | bat_id[1];
                stm_flash[77] = (bat_id[2] << 8) | bat_id[3];
                stm_flash[78] = (bat_id[4] << 8) | bat_id[5];
                stm_flash[79] = (bat_id[6] << 8) | bat_id[7];

                // SOH in the high byte and HX in the low; their limits (10..150 and 10..200) keep
                // each within a byte. read_4 builds the same layout from the device's reply.
                stm_flash[80] = (Convert.ToUInt16(SOH.Text) << 8) | Convert.ToUInt16(HX.Text);

                stm_flash[81] = Convert.ToUInt16(heterWt.Text);
                // Heater power in hundreds: 200 becomes 2 and 3000 becomes 30; read_5 multiplies
                // by 100 again, so 250 would come back as 200.
                stm_flash[81] = (byte)(stm_flash[81] / 100);

                setupsetingString = "";
                // Words 0 to 81 as decimal numbers, each followed by a comma, the last one
                // included; Button_Load_files' pattern expects exactly that trailing comma after
                // the 82nd value.
                for (int i = 0; i < 82; i++)
                    {
                        setupsetingString += Convert.ToString(stm_flash[i]);
                        setupsetingString += ",";
                    }
                }
            catch (Exception e)
                {
                LogMsg("Ошибка подготовки данных: " + e.Message);
                throw;
                }
            }

        /* вывод кривой на дисплей программы*/
        private void krivTodispl()
            {
            try
                {
                // Copies volt_percent into the fifty-one boxes; any exception is only logged, and
                // the start voltage and totals below are then skipped.
                percent0.Text = Convert.ToString(volt_percent[0]);
                percent1.Text = Convert.ToString(volt_percent[1]);
                percent2.Text = Convert.ToString(volt_percent[2]);
                percent3.Text = Convert.ToString(volt_percent[3]);
                percent4.Text = Convert.ToString(volt_percent[4]);
                percent5.Text = Convert.ToString(volt_percent[5]);
                percent6.Text = Convert.ToString(volt_percent[6]);
                percent7.Text = Convert.ToString(volt_percent[7]);
                percent8.Text = Convert.ToString(volt_percent[8]);
                percent9.Text = Convert.ToString(volt_percent[9]);
                percent10.Text = Convert.ToString(volt_percent[10]);
                percent11.Text = Convert.ToString(volt_percent[11]);
                percent12.Text = Convert.ToString(volt_percent[12]);
                percent13.Text = Convert.ToString(volt_percent[13]);
                percent14.Text = Convert.ToString(volt_percent[14]);
                percent15.Text = Convert.ToString(volt_percent[15]);
                percent16.Text = Convert.ToString(volt_percent[16]);
                percent17.Text = Convert.ToString(volt_percent[17]);
                percent18.Text = Convert.ToString(volt_percent[18]);
                percent19.Text = Convert.ToString(volt_percent[19]);
                percent20.Text = Convert.ToString(volt_percent[20]);
                percent21.Text = Convert.ToString(volt_percent[21]);
                percent22.Text = Convert.ToString(volt_percent[22]);
                percent23.Text = Convert.ToString(volt_percent[23]);
                percent24.Text = Convert.ToString(volt_percent[24]);
                percent25.Text = Convert.ToString(volt_percent[25]);
                percent26.Text = Convert.ToString(volt_percent[26]);
                percent27.Text = Convert.ToString(volt_percent[27]);
                percent28.Text = Convert.ToString(volt_percent[28]);
                percent29.Text = Convert.ToString(volt_percent[29]);
                percent30.Text = Convert.ToString(volt_percent[30]);
                percent31.Text = Convert.ToString(volt_percent[31]);
                percent32.Text = Convert.ToString(volt_percent[32]);
                percent33.Text = Convert.ToString(volt_percent[33]);
                percent34.Text = Convert.ToString(volt_percent[34]);
                percent35.Text = Convert.ToString(volt_percent[35]);
                percent36.Text = Convert.ToString(volt_percent[36]);
                percent37.Text = Convert.ToString(volt_percent[37]);
                percent38.Text = Convert.ToString(volt_percent[38]);
                percent39.Text = Convert.ToString(volt_percent[39]);
                percent40.Text = Convert.ToString(volt_percent[40]);
                percent41.Text = Convert.ToString(volt_percent[41]);
                percent42.Text = Convert.ToString(volt_percent[42]);
                percent43.Text = Convert.ToString(volt_percent[43]);
                percent44.Text = Convert.ToString(volt_percent[44]);
                percent45.Text = Convert.ToString(volt_percent[45]);
                percent46.Text = Convert.ToString(volt_percent[46]);
                percent47.Text = Convert.ToString(volt_percent[47]);
                percent48.Text = Convert.ToString(volt_percent[48]);
                percent49.Text = Convert.ToString(volt_percent[49]);
                percent50.Text = Convert.ToString(volt_percent[50]);
                // Every curve display resets the start voltage box to 550 before the totals are
                // recomputed, so a value read into startV is replaced whenever a curve preset is
                // shown.
                startV.Text = "550";
                calk_alvolt();
                }
            catch (Exception e)
                {
                LogMsg("Ошибка вывода кривой: " + e.Message);
                }
            }

        /* выводим напряжения батареи при 100% и 80% для того что бы видеть, если их ничего нет, то напряжение аномальное и устройство перезапишет его*/
        private void calk_alvolt()
            {
            try
                {
                // The boxes are copied into volt_percent first, so the totals follow what the user
                // typed rather than a preset still in the array; an empty box throws, and the two
                // totals keep their previous text.
                diagram_read_custom();
                // 80% total: index ch80to / 2 picks the curve point for the charge limit (90 gives
                // point 45, 86 gives 43). Example with point 200, startV 550 and plues80 25: (200
                // + 550) * 5 + 25 = 3775. The 100% total below uses point 50 and plues100 the same
                // way.
                napr80percent.Text = Convert.ToString((volt_percent[(ch80to / 2)] + Convert.ToUInt16(startV.Text)) * 5 + Convert.ToUInt16(plues80.Text));
                napr100percent.Text = Convert.ToString((volt_percent[(50)] + Convert.ToUInt16(startV.Text)) * 5 + Convert.ToUInt16(plues100.Text));
                }
            catch (Exception e)
                {
                LogMsg("Ошибка расчёта напряжений: " + e.Message);
                }
            }


        // создание файла и записи настроек из кнопки save file
        private void CreatBinaryFilestring(string name, String dataa)
            {
            // File.Create creates the file or truncates an existing one, so each save replaces the
            // whole settings file.
            using (System.IO.FileStream fs =
                System.IO.File.Create(name))
                {
                // GetBytes returns the encoded text only; the byte order mark option of the
                // encoder is not written by this call.
                byte[] info = new UTF8Encoding(true).GetBytes(dataa);
                fs.Write(info, 0, info.Length);
                }
            }

        // запись блока данных в существующий файл с заданной позиции
        private void PatchBinaryFile(string name, int position, uint[] dataa, int langth_insert)
            {
            using (Stream mod = File.Open(name, FileMode.Open))
                {
                // Overwrites bytes in place from position on without truncating the file.
                // langth_insert is a byte count: BlockCopy takes that many bytes from the uint
                // array (four per element), so it must not exceed dataa.Length * 4 or BlockCopy
                // throws.
                mod.Position = position;
                byte[] ys;
                ys = new byte[dataa.Length * 4];
                System.Buffer.BlockCopy(dataa, 0, ys, 0, langth_insert);
                mod.Write(ys, 0, langth_insert);
                }
            }

        // после считывания данных из файла или из устройства, переводим данные в красивый вид в программе
        private void discrept_fromstring_tosetup(byte com)
            {
            try
                {
                byte f_pod=1;
                // настройка кнопок батареи 1 ки
                int napalVVB1 = 0;
                int napalVVB2 = 0;
                // Unpacks word 1 with the layout Calc_for_send uses: 588 gives vvb1 4 (588 & 7),
                // cur1 1, temp1 1 and cells1 1.
                int vvb1_code = stm_flash[1] & 7; //настройка батареи 1ки
                int cur1_code = (stm_flash[1] >> 3) & 7; //настройка датчика тока 1ки
                int temp1_code = (stm_flash[1] >> 6) & 7; //настройка датчика температуры 1ки
                int cells1_code = (stm_flash[1] >> 9) & 7; //настройка датчика напряжения ячеек 1ки

                int vvb2_code = (stm_flash[2] & 7); //настройка батареи 2ки
                int cur2_code = (stm_flash[2] >> 3) & 7; //настройка датчика тока 2ки
                int temp2_code = (stm_flash[2] >> 6) & 7; //настройка датчика температуры 2ки
                int cells2_code = (stm_flash[2] >> 9) & 7; //настройка датчика напряжения ячеек 2ки
                // корректировка температуры
                int tempcor1_code = (stm_flash[10]);
                int tempcor2_code = (stm_flash[14]);

                // Set before the buttons below. A Checked handler that rewrites startV, as the
                // curve presets do through krivTodispl, would overwrite it, which is one reason
                // callers run this method twice: buttons already checked raise no event the second
                // time, so the value set here then stays.
                startV.Text = Convert.ToString(stm_flash[6]);

                // помощь при включении
                byte help_paused = 0;
                // Help is switched off while buttons are checked, so their handlers show no hint
                // dialogs during unpacking, and is switched back on near the end.
                if (help == 1)
                    {
                    help = 0;
                    help_paused = 1;
                    }

                // Capacities come back from word 0 and the first battery's percent in word 11;
                // dividing by 3500 = 35 * 100 undoes both the factor 35 and the percentage (see
                // the 6300 example in Calc_for_send).
                napalVVB1 = stm_flash[0] * stm_flash[11] / 3500;
                napalVVB2 = stm_flash[0] * (100 - stm_flash[11]) / 3500;
                ahvvb.Text = Convert.ToString(napalVVB1);
                ahvvb2.Text = Convert.ToString(napalVVB2);

                // настройка первой кнопки
                switch (vvb1_code)  // настройка батареи
                    {
                    // Codes without a case leave the buttons as they were. Setting IsChecked
                    // raises a button's Checked event only when its state changes.
                    case 1:
                        {
                        this.RB24lifdopBATvvb1.IsChecked = true;
                        }
                        break;
                    case 2:
                        {
                        this.RB24lifBATvvb1.IsChecked = true;
                        }
                        break;
                    case 3:
                        {
                        this.RB30lifBATvvb1.IsChecked = true;
                        }
                        break;
                    case 4:
                        {
                        this.RBnmcBATvvb1.IsChecked = true;
                        }
                        break;
                    case 5:
                        {
                        this.RBncaBATvvb1.IsChecked = true;
                        }
                        break;
                    case 6:
                        {
                        this.RBlifepo4BATvvb1.IsChecked = true;
                        }
                        break;
                    }

                // 1 кнопка
                switch (cur1_code) //настройка датчика тока
                    {
                    case 1:
                        {
                        this.RBcan2lbcCURvvb1.IsChecked = true;
                        }
                        break;
                    case 3:
                        {
                        this.RBcan2shuntCURvvb1.IsChecked = true;
                        }
                        break;
                    }


                switch (temp1_code)  // настройка датчика температуры
                    {
                    case 1:
                        {
                        this.RBcan2tempvvb1.IsChecked = true;
                        }
                        break;
                    case 2:
                        {
                        this.RBcan3tempvvb1.IsChecked = true;
                        }
                        break;
                    }

                switch (cells1_code)  // настройка датчика напряжения
                    {
                    case 1:
                        {
                        this.RBcan2cellvvb1.IsChecked = true;
                        }
                        break;
                    case 2:
                        {
                        this.RBcan3cellvvb1.IsChecked = true;
                        }
                        break;
                    }

                // 2 кнопка
                // корректировка температуры
                switch (tempcor1_code)  // настройка корректировки датчика температуры
                    {
                    // Temperature correction codes 20 to 30 map in order onto the M5..M1 buttons,
                    // the no-correction button (25) and P1..P5; other values leave the buttons
                    // unchanged.
                    case 20:
                        {
                        this.RBcortempM5vvb1.IsChecked = true;
                        }
                        break;
                    case 21:
                        {
                        this.RBcortempM4vvb1.IsChecked = true;
                        }
                        break;
                    case 22:
                        {
                        this.RBcortempM3vvb1.IsChecked = true;
                        }
                        break;
                    case 23:
                        {
                        this.RBcortempM2vvb1.IsChecked = true;
                        }
                        break;
                    case 24:
                        {
                        this.RBcortempM1vvb1.IsChecked = true;
                        }
                        break;
                    case 25:
                        {
                        this.RBcortempvvb1.IsChecked = true;
                        }
                        break;
                    case 26:
                        {
                        this.RBcortempP1vvb1.IsChecked = true;
                        }
                        break;
                    case 27:
                        {
                        this.RBcortempP2vvb1.IsChecked = true;
                        }
                        break;
                    case 28:
                        {
                        this.RBcortempP3vvb1.IsChecked = true;
                        }
                        break;
                    case 29:
                        {
                        this.RBcortempP4vvb1.IsChecked = true;
                        }
                        break;
                    case 30:
                        {
                        this.RBcortempP5vvb1.IsChecked = true;
                        }
                        break;
                    }

                // For the second battery 0 is a real choice (no battery), while code 1 has no case
                // here.
                switch (vvb2_code)  // настройка 2 кнопок батареи
                    {
                    case 0:
                        {
                        this.RBnoBATvvb2.IsChecked = true;
                        }
                        break;
                    case 2:
                        {
                        this.RB24lifBATvvb2.IsChecked = true;
                        }
                        break;
                    case 3:
                        {
                        this.RB30lifBATvvb2.IsChecked = true;
                        }
                        break;
                    case 4:
                        {
                        this.RBnmcBATvvb2.IsChecked = true;
                        }
                        break;
                    case 5:
                        {
                        this.RBncaBATvvb2.IsChecked = true;
                        }
                        break;
                    case 6:
                        {
                        this.RBlifepo4BATvvb2.IsChecked = true;
                        }
                        break;
                    }

                switch (cur2_code)  // настройка датчика тока
                    {
                    case 0:
                        {
                        this.RBnocursensvvb2.IsChecked = true;
                        }
                        break;
                    case 1:
                        {
                        this.RBCAN3cursensvvb2.IsChecked = true;
                        }
                        break;
                    case 3:
                        {
                        this.RBCAN3cursensshuntvvb2.IsChecked = true;
                        }
                        break;
                    }

                switch (temp2_code)  // настройка датчика температуры
                    {
                    case 0:
                        {
                        this.RBnotempsensvvb2.IsChecked = true;
                        }
                        break;
                    case 1:
                        {
                        this.RBCAN2tempsensvvb2.IsChecked = true;
                        }
                        break;
                    case 2:
                        {
                        this.RBCAN3tempsensvvb2.IsChecked = true;
                        }
                        break;
                    }

                switch (cells2_code)  // настройка датчика напряжения ячеек
                    {
                    case 0:
                        {
                        this.RBnocellsensvvb2.IsChecked = true;
                        }
                        break;
                    case 1:
                        {
                        this.RBCAN2cellsensvvb2.IsChecked = true;
                        }
                        break;
                    case 2:
                        {
                        this.RBCAN3cellsensvvb2.IsChecked = true;
                        }
                        break;
                    }

                // коректировка была в 2 кнопке
                switch (tempcor2_code)  // настройка корректировки датчика температуры
                    {
                    case 20:
                        {
                        this.RBcortempM5vvb2.IsChecked = true;
                        }
                        break;
                    case 21:
                        {
                        this.RBcortempM4vvb2.IsChecked = true;
                        }
                        break;
                    case 22:
                        {
                        this.RBcortempM3vvb2.IsChecked = true;
                        }
                        break;
                    case 23:
                        {
                        this.RBcortempM2vvb2.IsChecked = true;
                        }
                        break;
                    case 24:
                        {
                        this.RBcortempM1vvb2.IsChecked = true;
                        }
                        break;
                    case 25:
                        {
                        this.RBnopoprTempsvvb2.IsChecked = true;
                        }
                        break;
                    case 26:
                        {
                        this.RBcortempP1vvb2.IsChecked = true;
                        }
                        break;
                    case 27:
                        {
                        this.RBcortempP2vvb2.IsChecked = true;
                        }
                        break;
                    case 28:
                        {
                        this.RBcortempP3vvb2.IsChecked = true;
                        }
                        break;
                    case 29:
                        {
                        this.RBcortempP4vvb2.IsChecked = true;
                        }
                        break;
                    case 30:
                        {
                        this.RBcortempP5vvb2.IsChecked = true;
                        }
                        break;
                    }

                // мощности
                pwr.Text = Convert.ToString(stm_flash[4]);
                Dis.Text = Convert.ToString(stm_flash[5]);

                // увелічеение
                Powplues.Text = Convert.ToString(stm_flash[18]);
                plues100.Text = Convert.ToString(stm_flash[13]);
                plues80.Text = Convert.ToString(stm_flash[17]);

                // настройки бмс
                switch (stm_flash[15])  // type isol
                    {
                    case 0:
                        {
                        this.RBisolNO.IsChecked = true;
                        }
                        break;
                    case 1:
                        {
                        this.RBisolCan2.IsChecked = true;
                        }
                        break;
                    case 2:
                        {
                        this.RBisolCan3.IsChecked = true;
                        }
                        break;
                    }

                // Upper cell limit codes are not in voltage order: 80, 30, 10, 0, 201 and 203 pick
                // the six buttons, matching the values their handlers put in cellUp.
                switch (stm_flash[16])  // type cells r high
                    {
                    case 80:
                        {
                        this.RBcelmax430.IsChecked = true;
                        }
                        break;
                    case 30:
                        {
                        this.RBcelmax425.IsChecked = true;
                        }
                        break;
                    case 10:
                        {
                        this.RBcelmax423.IsChecked = true;
                        }
                        break;
                    case 0:
                        {
                        this.RBcelmax420.IsChecked = true;
                        }
                        break;
                    case 201:
                        {
                        this.RBcelmax418.IsChecked = true;
                        }
                        break;
                    case 203:
                        {
                        this.RBcelmax416.IsChecked = true;
                        }
                        break;
                    }

                // 100 and 80 pick the two fixed buttons; any other value selects 'other'.
                if (stm_flash[20] == 100)
                    {
                    this.RBcelmin300.IsChecked = true;
                    }
                else if (stm_flash[20] == 80)
                    {
                    this.RBcelmin280.IsChecked = true;
                    }
                else
                    {
                    this.RBcelminOTHER.IsChecked = true;
                    }
                // The box always shows the stored value as value * 10 + 2000, e.g. 80 gives 2800,
                // so choosing 'other' later starts from it.
                int cellminofther = stm_flash[20];
                cellminofther *= 10;
                cellminofther += 2000;
                cellminother.Text = Convert.ToString(cellminofther);

                // charge to 80  
                switch (stm_flash[21])
                    {
                    case 80:
                        {
                        this.RBcharge8080.IsChecked = true;
                        }
                        break;
                    case 86:
                        {
                        this.RBcharge8086.IsChecked = true;
                        }
                        break;
                    case 90:
                        {
                        this.RBcharge8090.IsChecked = true;
                        }
                        break;
                    case 96:
                        {
                        this.RBcharge8096.IsChecked = true;
                        }
                        break;
                    }

                // Each flag bit is read back from the position Calc_for_send wrote it to in words
                // 7, 12, 22 and 29; setting a checkbox raises its Checked or Unchecked event only
                // when the state changes.
                if ((stm_flash[7] & 0b0000_0100) > 0)
                    {
                    this.slowRECUP.IsChecked = true;
                    }
                else
                    {
                    this.slowRECUP.IsChecked = false;
                    }

                if ((stm_flash[12] & 0b0000_0001) > 0)
                    {
                    PoT_ADC.IsChecked = true;
                    }
                else
                    {
                    PoT_ADC.IsChecked = false;
                    }
                if ((stm_flash[12] & 0b0000_0010) > 0)
                    {
                    rear_mot_flag.IsChecked = true;
                    }
                else
                    {
                    rear_mot_flag.IsChecked = false;
                    }
                if ((stm_flash[12] & 0b0000_0100) > 0)
                    {
                    superECO.IsChecked = true;
                    }
                else
                    {
                    superECO.IsChecked = false;
                    }
                if ((stm_flash[12] & 0b0001_0000) > 0)
                    {
                    revers_333.IsChecked = true;
                    }
                else
                    {
                    revers_333.IsChecked = false;
                    }
                if ((stm_flash[12] & 0b0010_0000) > 0)
                    {
                    stopRECUP.IsChecked = true;
                    }
                else
                    {
                    stopRECUP.IsChecked = false;
                    }
                if ((stm_flash[12] & 0b0100_0000) > 0)
                    {
                    stopSOH.IsChecked = true;
                    }
                else
                    {
                    stopSOH.IsChecked = false;
                    }
                if ((stm_flash[12] & 0b1000_0000) > 0)
                    {
                    stopHX.IsChecked = true;
                    }
                else
                    {
                    stopHX.IsChecked = false;
                    }
                if ((stm_flash[22] & 0b0000_0001) > 0)
                    {
                    heter_valid.IsChecked = true;
                    }
                else
                    {
                    heter_valid.IsChecked = false;
                    }
                // подогрев после рекуперации
                if ((stm_flash[22] & 0b0000_0010) > 0)
                    {
                    stop_shim_heter.IsChecked = true;
                    }
                else
                    {
                    stop_shim_heter.IsChecked = false;
                    }
                // отключение штатного алгоритма
                if ((stm_flash[22] & 0b0010_0000) > 0)
                    {
                    stop_ori_heter.IsChecked = true;
                    }
                else
                    {
                    stop_ori_heter.IsChecked = false;
                    }
                if ((stm_flash[22] & 0b0000_0100) > 0)
                    {
                    passive_heter.IsChecked = true;
                    }
                else
                    {
                    passive_heter.IsChecked = false;
                    }

                // вывод мощности на приборную панель
                if ((stm_flash[22] & 0b0001_0000) > 0)
                    {
                    pwr_dush.IsChecked = true;
                    }
                else
                    {
                    pwr_dush.IsChecked = false;
                    }
                // служебные температуры
                park_t.Text = Convert.ToString(stm_flash[23] - 10);
                // Both temperatures lose the +10 offset added when packing: a stored 1 shows as
                // -9.
                plugin_t.Text = Convert.ToString(stm_flash[24] - 10);
                // настройка зедней оси, или типа бмс для машины от завода.
                if ((stm_flash[22] & 0b0100_0000) > 0)
                    {
                    rear_mot_em61.IsChecked = true;
                    }
                else
                    {
                    rear_mot_em61.IsChecked = false;
                    }
                // плеча мощности
                pwr_4wd.Text = Convert.ToString(stm_flash[19] * 10);

                // плечо рекуперации
                recup_4wd.Text = Convert.ToString(stm_flash[25]);
                //электро температура
                FCH.Text = Convert.ToString(stm_flash[26]);

                // Curve codes match the diagram_num values set by the preset handlers. The curve
                // boxes are filled after this switch, so the values from words 50 to 75 replace
                // whatever a curve button's handler showed.
                switch (stm_flash[27])
                    {
                    case 0:
                        {
                        this.RBcatl.IsChecked = true;
                        }
                        break;
                    case 1:
                        {
                        this.RBcatl43.IsChecked = true;
                        }
                        break;
                    case 3:
                        {
                        this.RBLG42.IsChecked = true;
                        }
                        break;
                    case 4:
                        {
                        this.RBLG43.IsChecked = true;
                        }
                        break;
                    case 10:
                        {
                        this.RB24.IsChecked = true;
                        }
                        break;
                    case 14:
                        {
                        this.RB30.IsChecked = true;
                        }
                        break;
                    case 20:
                        {
                        this.RB40.IsChecked = true;
                        }
                        break;
                    case 30:
                        {
                        this.RBbatcustom.IsChecked = true;
                        }
                        break;
                    }
                // корректировка токов от бмса
                if ((stm_flash[29] & 0b0000_0001) > 0)
                    {
                    BIC.IsChecked = true;
                    }
                else
                    {
                    BIC.IsChecked = false;
                    }

                // Each curve word holds two points, high byte first; word 75 supplies only point
                // 50. The boxes, not volt_percent, receive the curve; calk_alvolt copies them in
                // later.
                percent0.Text = Convert.ToString(stm_flash[50] >> 8);
                percent1.Text = Convert.ToString(stm_flash[50] & 0xFF);
                percent2.Text = Convert.ToString(stm_flash[51] >> 8);
                percent3.Text = Convert.ToString(stm_flash[51] & 0xFF);
                percent4.Text = Convert.ToString(stm_flash[52] >> 8);
                percent5.Text = Convert.ToString(stm_flash[52] & 0xFF);
                percent6.Text = Convert.ToString(stm_flash[53] >> 8);
                percent7.Text = Convert.ToString(stm_flash[53] & 0xFF);
                percent8.Text = Convert.ToString(stm_flash[54] >> 8);
                percent9.Text = Convert.ToString(stm_flash[54] & 0xFF);
                percent10.Text = Convert.ToString(stm_flash[55] >> 8);
                percent11.Text = Convert.ToString(stm_flash[55] & 0xFF);
                percent12.Text = Convert.ToString(stm_flash[56] >> 8);
                percent13.Text = Convert.ToString(stm_flash[56] & 0xFF);
                percent14.Text = Convert.ToString(stm_flash[57] >> 8);
                percent15.Text = Convert.ToString(stm_flash[57] & 0xFF);
                percent16.Text = Convert.ToString(stm_flash[58] >> 8);
                percent17.Text = Convert.ToString(stm_flash[58] & 0xFF);
                percent18.Text = Convert.ToString(stm_flash[59] >> 8);
                percent19.Text = Convert.ToString(stm_flash[59] & 0xFF);
                percent20.Text = Convert.ToString(stm_flash[60] >> 8);
                percent21.Text = Convert.ToString(stm_flash[60] & 0xFF);
                percent22.Text = Convert.ToString(stm_flash[61] >> 8);
                percent23.Text = Convert.ToString(stm_flash[61] & 0xFF);
                percent24.Text = Convert.ToString(stm_flash[62] >> 8);
                percent25.Text = Convert.ToString(stm_flash[62] & 0xFF);
                percent26.Text = Convert.ToString(stm_flash[63] >> 8);
                percent27.Text = Convert.ToString(stm_flash[63] & 0xFF);
                percent28.Text = Convert.ToString(stm_flash[64] >> 8);
                percent29.Text = Convert.ToString(stm_flash[64] & 0xFF);
                percent30.Text = Convert.ToString(stm_flash[65] >> 8);
                percent31.Text = Convert.ToString(stm_flash[65] & 0xFF);
                percent32.Text = Convert.ToString(stm_flash[66] >> 8);
                percent33.Text = Convert.ToString(stm_flash[66] & 0xFF);
                percent34.Text = Convert.ToString(stm_flash[67] >> 8);
                percent35.Text = Convert.ToString(stm_flash[67] & 0xFF);
                percent36.Text = Convert.ToString(stm_flash[68] >> 8);
                percent37.Text = Convert.ToString(stm_flash[68] & 0xFF);
                percent38.Text = Convert.ToString(stm_flash[69] >> 8);
                percent39.Text = Convert.ToString(stm_flash[69] & 0xFF);
                percent40.Text = Convert.ToString(stm_flash[70] >> 8);
                percent41.Text = Convert.ToString(stm_flash[70] & 0xFF);
                percent42.Text = Convert.ToString(stm_flash[71] >> 8);
                percent43.Text = Convert.ToString(stm_flash[71] & 0xFF);
                percent44.Text = Convert.ToString(stm_flash[72] >> 8);
                percent45.Text = Convert.ToString(stm_flash[72] & 0xFF);
                percent46.Text = Convert.ToString(stm_flash[73] >> 8);
                percent47.Text = Convert.ToString(stm_flash[73] & 0xFF);
                percent48.Text = Convert.ToString(stm_flash[74] >> 8);
                percent49.Text = Convert.ToString(stm_flash[74] & 0xFF);
                percent50.Text = Convert.ToString(stm_flash[75] >> 8);


                // The ID words are split back into eight bytes; bytes outside printable ASCII
                // (0x20 to 0x7E) show as dots.
                bat_id[0] = ((byte)((stm_flash[76] >> 8) & 0xFF));
                bat_id[1] = ((byte)((stm_flash[76] >> 0) & 0xFF));
                bat_id[2] = ((byte)((stm_flash[77] >> 8) & 0xFF));
                bat_id[3] = ((byte)((stm_flash[77] >> 0) & 0xFF));
                bat_id[4] = ((byte)((stm_flash[78] >> 8) & 0xFF));
                bat_id[5] = ((byte)((stm_flash[78] >> 0) & 0xFF));
                bat_id[6] = ((byte)((stm_flash[79] >> 8) & 0xFF));
                bat_id[7] = ((byte)((stm_flash[79] >> 0) & 0xFF));
                char[] serialChars = new char[8];
                for (int i = 0; i < 8; i++)
                    serialChars[i] = (bat_id[i] >= 0x20 && bat_id[i] < 0x7F) ? (char)bat_id[i] : '.';
                string serialStr = new string(serialChars);

                // All-zero words or a result made only of dots count as the fixed ID, as does the
                // fixed text itself, so only a readable, different ID enables the box in custom
                // mode with batidmode 1.
                bool allZero = (stm_flash[76] == 0 && stm_flash[77] == 0 && stm_flash[78] == 0 && stm_flash[79] == 0);
                bool allDots = !allZero && (serialStr == "........" || serialStr.Trim('.') == "");

                if (serialStr == "*RUSSIA*" || allZero || allDots)
                    {
                    batidmode = 0;
                    RBbatidRussia.IsChecked = true;
                    BattIdBox.Text = "*RUSSIA*";
                    BattIdBox.IsEnabled = false;
                    }
                else
                    {
                    batidmode = 1;
                    RBbatidCustom.IsChecked = true;
                    BattIdBox.IsEnabled = true;
                    BattIdBox.Text = serialStr;
                    }

                SOH.Text = Convert.ToString(stm_flash[80] >> 8);
                HX.Text = Convert.ToString(stm_flash[80] & 0xFF);
                // Qcs and L1L2s are not stored in the image, so every unpack resets them to 0.
                Qcs.Text = "0";
                L1L2s.Text = "0";

                heterWt.Text = Convert.ToString(stm_flash[81]);


                // помощь при чтении
                if (help_paused == 1)
                    {
                        help = 1;
                        help_paused = 0;
                    }

                // com 1 makes the first such call trigger one more full device read, with
                // second_read preventing a loop; Read_COMports_f and Button_Load_files pass 0.
                if (com == 1)
                    {
                    if (second_read == 1)
                        {
                        second_read = 0;
                        Read_COMports_f();
                        }
                    if (f_pod == 0)
                        {
                        Read_COMports_f();  // колхоз, но это экономит нам время при считывании COM-порта
                        }
                    }
                }
            catch (Exception e)
                {
                LogMsg("Ошибка разбора настроек: " + e.Message);
                }
            }

        //ищем COM-порты
        private void FilLComPorts()
            {
            try
                {
                // ports and the combo list are both refreshed; comPorts is the bound ItemsSource,
                // so Clear and Add update the box directly.
                ports = SerialPort.GetPortNames();
                string port_names = "";
                comPorts.Clear();
                foreach (string item in SerialPort.GetPortNames())
                    {
                    port_names += item;
                    port_names += " ";
                    comPorts.Add(item);
                    }
                LogMsg("Обноружены порты:  " + port_names);
                }
            catch (Exception e)
                {
                LogMsg("Ошибка поиска COM-портов: " + e.Message);
                }
            }


        //чтение из COM-порта
        private void Read_COMports_f()
            {
            try
                {
                // Sends the five read requests in order. read_1, read_2, read_4 and read_5 each
                // get one retry after a one second pause. Once read_ok is 0, the && skips every
                // later request, but the pauses still run.
                int read_ok = 1;

                // системные команды ELM327
                if (read_1() == 1)
                    {
                    read_ok = 1;
                    }
                else
                    {
                    Thread.Sleep(1000);
                    if (read_1() == 1)
                        {
                        read_ok = 1;
                        }
                    else
                        {
                        read_ok = 0;
                        }
                    }

                Thread.Sleep(100);
                if ((read_ok == 1) && (read_2() == 1))
                    {
                    read_ok = 1;
                    }
                else
                    {
                    Thread.Sleep(1000);
                    if ((read_ok == 1) && (read_2() == 1))
                        {
                        read_ok = 1;
                        }
                    else
                        {
                        read_ok = 0;
                        }
                    }
                Thread.Sleep(100);
                // read_3 is always sent, and its result does not touch read_ok, so a missing ID
                // reply does not fail the read.
                read_3();
                if ((read_ok == 1) && (read_4() == 1))
                    {
                    read_ok = 1;
                    }
                else
                    {
                    Thread.Sleep(1000);
                    if ((read_ok == 1) && (read_4() == 1))
                        {
                        read_ok = 1;
                        }
                    else
                        {
                        read_ok = 0;
                        }
                    }
                Thread.Sleep(100);
                if ((read_ok == 1) && (read_5() == 1))
                    {
                    read_ok = 1;
                    }
                else
                    {
                    Thread.Sleep(1000);
                    if ((read_ok == 1) && (read_5() == 1))
                        {
                        read_ok = 1;
                        }
                    else
                        {
                        read_ok = 0;
                        }
                    }

                Thread.Sleep(100);
                // Runs whatever read_ok is. Words from frames that did not arrive keep their
                // earlier values.
                discrept_fromstring_tosetup(0);
                Thread.Sleep(1000);
                // The unpack runs twice with a pause: buttons whose Checked handlers rewrote other
                // controls in the first pass are already checked in the second and raise no event,
                // so the second pass restores those controls from stm_flash.
                discrept_fromstring_tosetup(0);

                // Success needs the four checked steps; read_3's result does not count. LogBox is
                // replaced by OK rather than appended to.
                if (read_ok == 1)
                    {
                    LogBox.Text = "OK";

                    System.Windows.MessageBox.Show("Чтение завершено", "",
                                                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                else
                    {
                    System.Windows.MessageBox.Show("ОШИБКА! попробуйте повторить, если не получается, то попробуйте заново подключится или переподключить ELM", "",
                                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            catch (Exception e)
                {
                LogMsg("Ошибка чтения настроек с устройства: " + e.Message);
                }
            }

        //чтение из COM-порта, данных настроек от 07b0-07b5
        private int read_1()
            {
            // Request for the first settings block. With automatic CAN formatting off (ATCAF0) the
            // adapter sends these bytes as given, and the reply is read from the frames tagged
            // with the 7BB header.
            string request = "065E12";
            string answer = "";
            int answer_ok = 1;


            answer = writeELM(request + "\r");
            // writeELM has already returned the reply; this pause only spaces out the next
            // request.
            Thread.Sleep(800);
            //пройдемся по каждому найденному блоку

            if (answer != null)
                {
                // With headers on (ATH1) and spaces off (ATS0) each reply frame appears as 7BB
                // followed by one run of hex digits, which the group takes up to the line end. A
                // run longer than 16 digits makes Convert.ToUInt64 throw, which Read_COMports_f
                // catches.
                Regex g = new Regex(@"7BB(\w*)", RegexOptions.Compiled);
                MatchCollection ma = g.Matches(answer);
                byte read_answer = 0;
                
                byte[] read_can = new byte[8];
                for (int i = 0; i < ma.Count; i++)
                    {
                    // Прочтем блок
                    UInt64 temp_can_read = Convert.ToUInt64(ma[i].Groups[1].Value, 16);
                    // The value is split into eight bytes, byte 0 first; fewer than 16 digits
                    // leave the leading bytes 0. Example: the run 01189C024C000A0E gives frame
                    // number 1 and then bytes 18 9C 02 4C 00 0A 0E.
                    read_can[0] = (byte)((temp_can_read >> 56) & 0xFF);
                    read_can[1] = (byte)((temp_can_read >> 48) & 0xFF);
                    read_can[2] = (byte)((temp_can_read >> 40) & 0xFF);
                    read_can[3] = (byte)((temp_can_read >> 32) & 0xFF);
                    read_can[4] = (byte)((temp_can_read >> 24) & 0xFF);
                    read_can[5] = (byte)((temp_can_read >> 16) & 0xFF);
                    read_can[6] = (byte)((temp_can_read >> 8) & 0xFF);
                    read_can[7] = (byte)((temp_can_read >> 0) & 0xFF);
                    // Byte 0 numbers the frame; each frame sets its own bit in read_answer, and a
                    // repeated frame simply overwrites the same words.
                    switch (read_can[0])
                        {
                        case 0x01:
                            {

                            read_answer |= 0b00000001;
                            // Frame 1 example continued: word 0 = 0x189C = 6300, word 1 = 0x024C =
                            // 588, word 2 = 0x000A = 10, word 3 = 0x0E = 14.
                            stm_flash[0] = (read_can[1] << 8) | read_can[2];
                            stm_flash[1] = (read_can[3] << 8) | read_can[4];
                            stm_flash[2] = (read_can[5] << 8) | read_can[6];
                            stm_flash[3] = (read_can[7]);
                            }
                            break;
                        case 0x02:
                            {

                            read_answer |= 0b00000010;
                            stm_flash[4] = (read_can[1]);
                            stm_flash[5] = (read_can[2]);
                            stm_flash[6] = (read_can[3] << 8) | read_can[4];
                            stm_flash[7] = (read_can[5] << 8) | read_can[6];
                            stm_flash[8] = 0;
                            }
                            break;
                        case 0x03:
                            {
                            read_answer |= 0b00000100;
                            stm_flash[9] = (read_can[1]);
                            stm_flash[10] = (read_can[2]);
                            stm_flash[11] = (read_can[3]);
                            stm_flash[12] = (read_can[4]);
                            stm_flash[13] = (read_can[5]);
                            stm_flash[14] = (read_can[6]);
                            stm_flash[15] = (read_can[7]);
                            }
                            break;
                        case 0x04:
                            {
                            read_answer |= 0b00001000;
                            stm_flash[16] = (read_can[1]);
                            stm_flash[17] = (read_can[2]);
                            stm_flash[18] = (read_can[3]);
                            stm_flash[19] = (read_can[4]);
                            stm_flash[20] = (read_can[5]);
                            stm_flash[21] = (read_can[6]);
                            stm_flash[22] = (read_can[7]);
                            }
                            break;
                        case 0x05:
                            {
                            read_answer |= 0b00010000;
                            // Temperatures are divided by 10 and given the +10 offset of the
                            // image: 20 becomes 20 / 10 + 10 = 12, which the panel shows as 2.
                            stm_flash[23] = (read_can[1] / 10) + 10;
                            stm_flash[24] = (read_can[2] / 10) + 10;
                            stm_flash[25] = (read_can[3]);
                            stm_flash[26] = (read_can[4]);
                            stm_flash[27] = (read_can[5]);
                            stm_flash[29] = (read_can[6]);
                            }
                            break;
                        }
                    }
                // All five frames must arrive; any missing one returns 0 and Read_COMports_f
                // retries once.
                if (read_answer == 0b00011111)
                    { 
                    answer_ok = 1;
                    if ((stm_flash[22] & 0b00000010) > 0)
                        {
                        stm_flash[22] &= 0b1111_1101;
                        }
                    else
                        {
                        stm_flash[22] |= 0b0000_0010;
                        }
                    }
                else
                    {
                    answer_ok = 0;
                    }
                }
            else
                {
                answer_ok = 0;
                }
            return (answer_ok);
            }

        //чтение из COM-порта, данных настроек от 07b6-07bb
        private int read_2()
            {
            // Curve block: eight frames carry the 51 curve bytes for words 50 to 75.
            string request = "065E13";
            string answer = "";
            int answer_ok = 1;

            answer = writeELM(request + "\r");

            Thread.Sleep(900);
            //пройдемся по каждому найденному блоку

            if (answer != null)
                {
                Regex g = new Regex(@"7BB(\w*)", RegexOptions.Compiled);
                MatchCollection ma = g.Matches(answer);
                byte read_answer = 0;
                
                byte[] read_can = new byte[8];
                for (int i = 0; i < ma.Count; i++)
                    {
                    // Прочтем блок
                    UInt64 temp_can_read = Convert.ToUInt64(ma[i].Groups[1].Value, 16);
                    read_can[0] = (byte)((temp_can_read >> 56) & 0xFF);
                    read_can[1] = (byte)((temp_can_read >> 48) & 0xFF);
                    read_can[2] = (byte)((temp_can_read >> 40) & 0xFF);
                    read_can[3] = (byte)((temp_can_read >> 32) & 0xFF);
                    read_can[4] = (byte)((temp_can_read >> 24) & 0xFF);
                    read_can[5] = (byte)((temp_can_read >> 16) & 0xFF);
                    read_can[6] = (byte)((temp_can_read >> 8) & 0xFF);
                    read_can[7] = (byte)((temp_can_read >> 0) & 0xFF);
                    switch (read_can[0])
                        {
                        case 0x01:
                            {

                            read_answer |= 0b00000001;
                            stm_flash[50] = (read_can[1] << 8) | read_can[2];
                            stm_flash[51] = (read_can[3] << 8) | read_can[4];
                            stm_flash[52] = (read_can[5] << 8) | read_can[6];
                            // Word 53 straddles frames 1 and 2: frame 1 supplies its high byte and
                            // frame 2 its low byte. Each side masks off only its own half first,
                            // so the word comes out right whichever frame arrives first; words 60,
                            // 67 and 74 are split the same way.
                            stm_flash[53] = stm_flash[53] & 0b0000_0000_1111_1111;
                            stm_flash[53] = (read_can[7] << 8) | stm_flash[53];
                            }
                            break;
                        case 0x02:
                            {

                            read_answer |= 0b00000010;
                            stm_flash[53] = stm_flash[53] & 0b1111_1111_0000_0000;
                            stm_flash[53] = stm_flash[53] | read_can[1];
                            stm_flash[54] = (read_can[2] << 8) | read_can[3];
                            stm_flash[55] = (read_can[4] << 8) | read_can[5];
                            stm_flash[56] = (read_can[6] << 8) | read_can[7];
                            }
                            break;
                        case 0x03:
                            {
                            read_answer |= 0b00000100;

                            stm_flash[57] = (read_can[1] << 8) | read_can[2];
                            stm_flash[58] = (read_can[3] << 8) | read_can[4];
                            stm_flash[59] = (read_can[5] << 8) | read_can[6];
                            stm_flash[60] = stm_flash[60] & 0b0000_0000_1111_1111;
                            stm_flash[60] = (read_can[7] << 8) | stm_flash[60];
                            }
                            break;
                        case 0x04:
                            {
                            read_answer |= 0b00001000;
                            stm_flash[60] = stm_flash[60] & 0b1111_1111_0000_0000;
                            stm_flash[60] = stm_flash[60] | read_can[1];
                            stm_flash[61] = (read_can[2] << 8) | read_can[3];
                            stm_flash[62] = (read_can[4] << 8) | read_can[5];
                            stm_flash[63] = (read_can[6] << 8) | read_can[7];

                            }
                            break;
                        case 0x05:
                            {
                            read_answer |= 0b00010000;
                            stm_flash[64] = (read_can[1] << 8) | read_can[2];
                            stm_flash[65] = (read_can[3] << 8) | read_can[4];
                            stm_flash[66] = (read_can[5] << 8) | read_can[6];
                            stm_flash[67] = stm_flash[67] & 0b0000_0000_1111_1111;
                            stm_flash[67] = (read_can[7] << 8) | stm_flash[67];
                            }
                            break;
                        case 0x06:
                            {
                            read_answer |= 0b00100000;
                            stm_flash[67] = stm_flash[67] & 0b1111_1111_0000_0000;
                            stm_flash[67] = stm_flash[67] | read_can[1];
                            stm_flash[68] = (read_can[2] << 8) | read_can[3];
                            stm_flash[69] = (read_can[4] << 8) | read_can[5];
                            stm_flash[70] = (read_can[6] << 8) | read_can[7];
                            }
                            break;
                        case 0x07:
                            {
                            read_answer |= 0b01000000;
                            stm_flash[71] = (read_can[1] << 8) | read_can[2];
                            stm_flash[72] = (read_can[3] << 8) | read_can[4];
                            stm_flash[73] = (read_can[5] << 8) | read_can[6];
                            stm_flash[74] = stm_flash[74] & 0b0000_0000_1111_1111;
                            stm_flash[74] = (read_can[7] << 8) | stm_flash[74];
                            }
                            break;
                        case 0x08:
                            {
                            read_answer |= 0b10000000;
                            stm_flash[74] = stm_flash[74] & 0b1111_1111_0000_0000;
                            stm_flash[74] = stm_flash[74] | read_can[1];
                            stm_flash[75] = (read_can[2] << 8) | read_can[3];
                            }
                            break;
                        }
                    }
                // All eight frame bits (0xFF) are required.
                if (read_answer == 0b11111111)
                    {
                    answer_ok = 1;
                    }
                else
                    {
                    answer_ok = 0;
                    }
                }
            else
                {
                answer_ok = 0;
                }
            return (answer_ok);
            }

        //чтение из COM-порта, данных настроек от 07C0
        private int read_3()
            {
            // ID block: every 7BB frame's eight bytes fill words 76 to 79, byte 0 included, so
            // with several frames the last one wins.
            string request = "065E14";
            string answer = "";
            int answer_ok = 1;

            answer = writeELM(request + "\r");
            Thread.Sleep(200);
            //пройдемся по каждому найденному блоку

            if (answer != null)
                {
                Regex g = new Regex(@"7BB(\w*)", RegexOptions.Compiled);
                MatchCollection ma = g.Matches(answer);
                
                byte[] read_can = new byte[8];
                for (int i = 0; i < ma.Count; i++)
                    {
                    // Прочтем блок
                    UInt64 temp_can_read = Convert.ToUInt64(ma[i].Groups[1].Value, 16);
                    read_can[0] = (byte)((temp_can_read >> 56) & 0xFF);
                    read_can[1] = (byte)((temp_can_read >> 48) & 0xFF);
                    read_can[2] = (byte)((temp_can_read >> 40) & 0xFF);
                    read_can[3] = (byte)((temp_can_read >> 32) & 0xFF);
                    read_can[4] = (byte)((temp_can_read >> 24) & 0xFF);
                    read_can[5] = (byte)((temp_can_read >> 16) & 0xFF);
                    read_can[6] = (byte)((temp_can_read >> 8) & 0xFF);
                    read_can[7] = (byte)((temp_can_read >> 0) & 0xFF);


                    stm_flash[76] = (read_can[0] << 8) | read_can[1];
                    stm_flash[77] = (read_can[2] << 8) | read_can[3];
                    stm_flash[78] = (read_can[4] << 8) | read_can[5];
                    stm_flash[79] = (read_can[6] << 8) | read_can[7];
                    }
                }
            else
                {
                answer_ok = 0;
                }
            // Any non-null reply returns 1; with no 7BB frame the ID words keep their earlier
            // values.
            return (answer_ok);
            }

        //чтение из COM-порта, данных настроек от 07C1
        private int read_4()
            {
            // SOH and HX block; only the first four bytes of each frame are used.
            string request = "065E15";
            string answer = "";
            int answer_ok = 1;

            answer = writeELM(request + "\r");
            Thread.Sleep(200);
            //пройдемся по каждому найденному блоку

            if (answer != null)
                {
                Regex g = new Regex(@"7BB(\w*)", RegexOptions.Compiled);
                MatchCollection ma = g.Matches(answer);
                
                byte[] read_can = new byte[8];
                for (int i = 0; i < ma.Count; i++)
                    {
                    // Прочтем блок
                    UInt64 temp_can_read = Convert.ToUInt64(ma[i].Groups[1].Value, 16);
                    read_can[0] = (byte)((temp_can_read >> 56) & 0xFF);
                    read_can[1] = (byte)((temp_can_read >> 48) & 0xFF);
                    read_can[2] = (byte)((temp_can_read >> 40) & 0xFF);
                    read_can[3] = (byte)((temp_can_read >> 32) & 0xFF);
                    read_can[4] = (byte)((temp_can_read >> 24) & 0xFF);
                    read_can[5] = (byte)((temp_can_read >> 16) & 0xFF);
                    read_can[6] = (byte)((temp_can_read >> 8) & 0xFF);
                    read_can[7] = (byte)((temp_can_read >> 0) & 0xFF);

                    // Two 16-bit values are divided by 100 and kept to 8 bits: 0x2710 = 10000
                    // gives 100, so a frame starting 27102710 yields word 80 = 100 * 256 + 100 =
                    // 25700, SOH and HX both 100. Like read_3, it returns 1 for any non-null
                    // reply.
                    int dv = (read_can[0] << 8) | read_can[1];
                    dv = dv / 100;
                    dv = dv & 0b1111_1111;

                    stm_flash[80] = (dv << 8);

                    dv = (read_can[2] << 8) | read_can[3];
                    dv = dv / 100;
                    dv = dv & 0b1111_1111;

                    stm_flash[80] = stm_flash[80] | dv;
                    }
                }
            else
                {
                answer_ok = 0;
                }
            return (answer_ok);
            }

        //чтение из COM-порта, данных настроек от 07C2
        private int read_5()
            {
            // Heater block: byte 0 times 100 becomes word 81, and byte 1 must equal 0x16 for
            // success. The last frame decides, and a reply without 7BB frames keeps the initial 1.
            string request = "065E16";
            string answer = "";
            int answer_ok = 1;

            answer = writeELM(request + "\r");
            Thread.Sleep(200);
            //пройдемся по каждому найденному блоку

            if (answer != null)
                {
                Regex g = new Regex(@"7BB(\w*)", RegexOptions.Compiled);
                MatchCollection ma = g.Matches(answer);
                
                byte[] read_can = new byte[8];
                for (int i = 0; i < ma.Count; i++)
                    {
                    // Прочтем блок
                    UInt64 temp_can_read = Convert.ToUInt64(ma[i].Groups[1].Value, 16);
                    read_can[0] = (byte)((temp_can_read >> 56) & 0xFF);
                    read_can[1] = (byte)((temp_can_read >> 48) & 0xFF);
                    read_can[2] = (byte)((temp_can_read >> 40) & 0xFF);
                    read_can[3] = (byte)((temp_can_read >> 32) & 0xFF);
                    read_can[4] = (byte)((temp_can_read >> 24) & 0xFF);
                    read_can[5] = (byte)((temp_can_read >> 16) & 0xFF);
                    read_can[6] = (byte)((temp_can_read >> 8) & 0xFF);
                    read_can[7] = (byte)((temp_can_read >> 0) & 0xFF);

                    // Example: byte 0 = 2 gives 200, so after a device read word 81 holds the
                    // value the heterWt box shows, while Calc_for_send stores it in hundreds.
                    stm_flash[81] = read_can[0];
                    stm_flash[81] *= 100;
                    if (read_can[1] == 0x16)
                        {
                        answer_ok = 1;
                        }
                    else
                        answer_ok = 0;

                    }
                }
            else
                {
                answer_ok = 0;
                }
            return (answer_ok);
            }

        //запись настроек в устройство через COM-порт
        int WriteData()
            {
            try
                {
                string request;
                string answer;
                int answer_ok = 1;

                   
                // Calc_for_send rethrows its errors, so nothing is sent when a box fails.
                Calc_for_send();
                int word = 0;

                //рабочие IDы BMSTimer

                request = "065E1100FFFF";

                // Word 0 goes first, with index 00 in the request: 065E11, 00, FFFF and four
                // uppercase hex digits of the value, e.g. 6300 gives 189C.
                request += stm_flash[0].ToString("x4").ToUpper();


                // системные команды ELM327
                writeELM("065e11\r");
                // The bare 065e11 above is sent without checking its reply; this pause separates
                // it from the request for word 0.
                Thread.Sleep(300);

                answer = writeELM(request + "\r");

                if (answer != null)
                    {
                    Regex g = new Regex(@"7BB(\w*)", RegexOptions.Compiled);
                    MatchCollection ma = g.Matches(answer);
                    
                    // The device's first 7BB frame must repeat the request text exactly
                    // (uppercase, no spaces). A different frame, no frame or no reply marks the
                    // write as failed, but sending continues with the next word.
                    if (ma.Count > 0)
                        {
                        // Прочтем блок

                        if (request != ma[0].Groups[1].Value)
                            {
                            answer_ok = 0;
                            }
                        }
                    else
                        {
                        answer_ok = 0;
                        }
                    }
                else
                    {
                    answer_ok = 0;
                    }

                word = 1;
                // Sends words 1 to 29 and then 50 to 81: reaching 30 jumps to 50, so words 30 to
                // 49 are never sent.
                for (; word < 82; word++)
                    {
                    if (word == 30)
                        {
                        word = 50;
                        }
                    Thread.Sleep(100);
                    request = "065E11";
                    // Example: word 4 = 254 sends 065E1104FFFF00FE. x2 gives two hex digits for
                    // the index (81 gives 51) and x4 four for the value; a value above 0xFFFF
                    // would give more digits.
                    request += word.ToString("x2").ToUpper();
                    request += "FFFF";
                    request += stm_flash[word].ToString("x4").ToUpper();



                    answer = writeELM(request + "\r");

                    if (answer != null)
                        {
                        Regex g = new Regex(@"7BB(\w*)", RegexOptions.Compiled);
                        MatchCollection ma = g.Matches(answer);
                        // Прочтем блок
                        if (ma.Count > 0)
                            {
                            // Same echo check as for word 0; one mismatch anywhere leaves
                            // answer_ok at 0 for the whole write.
                            if (request != ma[0].Groups[1].Value)
                                {
                                answer_ok = 0;
                                }
                            }
                        else
                            {
                            answer_ok = 0;
                            }
                        }
                    else
                        {
                        answer_ok = 0;
                        }
                    }
                Thread.Sleep(100);
                // Closing request after all words, with its reply ignored; it is sent even when
                // some words failed.
                request = "065E11C9";
                writeELM(request + "\r");
                Thread.Sleep(100);
                // LogBox gets OK or F, replacing the log; WRite_COMports shows the result dialog.
                if (answer_ok == 1) {
                    LogBox.Text = "OK";
                   } else {
                    LogBox.Text = "F";
                }
                return (answer_ok);
                }
                catch (Exception e)
                {
                LogMsg("Ошибка записи в устройство: " + e.Message);
                return (0);
                }
            }
        //общение с панелью ELM
        private string writeELM(string send_data)
        {
            try
            {
                // n counts 10 ms waits for the first byte, so the wait lasts about one second;
                // send_timeout marks that bytes have arrived during a pass.
                byte n = 0;
                byte send_timeout = 0;
                // No open port returns null, which every reader treats as a failed step.
                if (_serialPort == null || !_serialPort.IsOpen)
                {
                    LogMsg("COM-порт не открыт.");
                    return null;
                }
                // Bytes already waiting are read out and then discarded by the reset to null, so
                // the returned text holds only what arrives after this send.
                while (_serialPort.BytesToRead > 0)
                    { rxmessage += _serialPort.ReadByte().ToString(); }
                rxmessage = null;
                // WriteLine adds the port's NewLine after the text; callers already end each
                // command with \r.
                _serialPort.WriteLine(send_data);
                n = 100;
                while (n > 0)
                {
                    Thread.Sleep(10);
                    n--;
                    // Reads the burst character by character with 3 ms pauses, so a reply that
                    // keeps coming without a longer gap is collected whole.
                    while (_serialPort.BytesToRead > 0)
                    {
                        Char ch = Convert.ToChar(_serialPort.ReadChar());
                        rxmessage += ch;
                        Thread.Sleep(3);
                        send_timeout = 1;
                    }
                    // After the first pass that received anything the outer loop ends, so the
                    // reply is whatever arrived before the first quiet gap; text that comes after
                    // a longer pause is dropped by the drain at the start of the next call.
                    if (send_timeout == 1) { send_timeout = 0; n = 0; }
                }
                // null when nothing arrived within about a second.
                return rxmessage;
            }
            catch (Exception e)
            {
                LogMsg("Ошибка обмена с ELM: " + e.Message);
                return null;
            }
        }


        //чтение ответа от панели ELM
        public void Read()
            {
            try
                {
                // Runs on readThread during connect. It reads only when the buffer is empty, so
                // ReadLine waits up to the 500 ms ReadTimeout for a line and shows it in a dialog;
                // a timeout is ignored.
                if (_serialPort.BytesToRead < 1) // Считываем только если есть данные в буфере.
                    {
                    try
                        {
                        string message = _serialPort.ReadLine();
                        MessageBox.Show(message); // выводят считанные события при сбросе с панали ELM
                        }
                    catch (TimeoutException)
                        {
                        // do nothing
                        }
                    }
                }
            catch (Exception e)
                {
                LogMsg("Ошибка чтения порта: " + e.Message);
                }
            }
        

        // Замена русской буквы на латинскую с той же клавиши клавиатуры (в верхнем регистре)
        private char RusToLat(char c)
            {
            // Maps a Cyrillic letter to the Latin key at the same keyboard position by its index
            // in two parallel strings of equal length, then uppercases it: ф is at index 12, like
            // a, so it gives A. Characters not in the list come back unchanged, and marks such as
            // [ stay as they are after ToUpper.
            string rus = "йцукенгшщзхъфывапролджэячсмитьбюё";
            string eng = "qwertyuiop[]asdfghjkl;'zxcvbnm,.`";
            int idx = rus.IndexOf(char.ToLower(c));
            return idx < 0 ? c : char.ToUpper(eng[idx]);
        }
        
        // Выбор стандартного ID батареи
        private void Batid_Russia_Checked(object sender, RoutedEventArgs e)
            {
            batidmode = 0;
            // BattIdBox may still be null if this handler runs while the window is being built.
            if (BattIdBox != null)
                {
                BattIdBox.Text = "*RUSSIA*";
                BattIdBox.IsEnabled = false;
                }
            }

        private void Batid_Custom_Checked(object sender, RoutedEventArgs e)
            {
            batidmode = 1;
            if (BattIdBox != null)
                {
                BattIdBox.IsEnabled = true; // очистка не нужна - пользователь вводит свой ID
                }
            }

        private void BattIdBox_TextChanged(object sender, TextChangedEventArgs e)
            {
            // Only filters in custom mode; in fixed mode the box holds *RUSSIA* and is disabled.
            if (BattIdBox == null || batidmode != 1) return;

            int oldCaret = BattIdBox.CaretIndex;
            string txt = BattIdBox.Text ?? "";

            // Конвертация кириллицы и нижнего регистра в верхний
            var sb = new System.Text.StringBuilder(txt.Length);
            foreach (char ch in txt)
                {
                // 'А'..'я' covers the basic Cyrillic capitals and small letters; Ё and ё lie
                // outside that range and are listed separately.
                if ((ch >= 'А' && ch <= 'я') || ch == 'Ё' || ch == 'ё')
                    sb.Append(RusToLat(ch));   // конвертируем кириллицу в латиницу
                else if (char.IsLetter(ch))
                    sb.Append(char.ToUpper(ch)); // строчные → заглавные
                else
                    sb.Append(ch); // всё остальное оставляем
                }

            string filtered = sb.ToString();

            if (filtered != txt)
                {
                // Setting Text raises TextChanged again; that pass finds nothing to change and
                // stops. The caret is put back when it still fits.
                BattIdBox.Text = filtered;
                if (oldCaret <= filtered.Length)
                    BattIdBox.CaretIndex = oldCaret;
                }
            }

        private void RadioButton_Checked_stm(object sender, RoutedEventArgs e)
            {
        }
        private void RadioButton_Checked_24_dop(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена дополнительная батарея любого типа, а основная является стандартной батареей 24. Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            // The six vvb1 handlers set codes 1 to 6, the values discrept_fromstring_tosetup maps
            // back to the same buttons; some first show a hint when help is 1.
            vvb1 = 1;
            }

        private void RadioButton_Checked_24_only(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена только стандартная батарея и она единственная. Если мешают советы, уберите галочку Help. ", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            vvb1 = 2;
            }

        private void RadioButton_Checked_30(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлены консервы от стандартного ниссан 30кВт*час, в машину где была батарея 24rf, либо кан-мост устанавливается в 30ку, для увеличения дальности хода, если у вас основная батарей 30ка и вы поставили дополнительную батарею с химией NMC или LiFePo4, то в данном пункте рекомендуется укстановить галочку NMC.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            vvb1 = 3;
            }

        private void RadioButton_Checked_nmc(object sender, RoutedEventArgs e)
            {
            vvb1 = 4;
            }

        private void RadioButton_Checked_nca(object sender, RoutedEventArgs e)
            {
            vvb1 = 5;
            }

        private void RadioButton_Checked_lifepo4(object sender, RoutedEventArgs e)
            {
            vvb1 = 6;
            }

        private void RadioButton_Checked_cur1lbc(object sender, RoutedEventArgs e)
            {
            // cur1 uses codes 1 and 3; temp1 and cells1 below use 1 and 2.
            cur1 = 1;
            }

        private void RadioButton_Checked_cur1shunt(object sender, RoutedEventArgs e)
            {
            cur1 = 3;
            }

        private void RadioButton_Checked_temp1can2(object sender, RoutedEventArgs e)
            {
            temp1 = 1;
            }

        private void RadioButton_Checked_temp1can3(object sender, RoutedEventArgs e)
            {
            temp1 = 2;
            }

        private void RadioButton_Checked_cells1can2(object sender, RoutedEventArgs e)
            {
            cells1 = 1;
            }

        private void RadioButton_Checked_cells1can3(object sender, RoutedEventArgs e)
            {
            cells1 = 2;
            }

        private void RadioButton_Checked_tcor1minus5(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            // The eleven correction handlers for each battery set codes 20 to 30 in order, 25
            // meaning no correction; all but the no-correction one show a hint when help is 1.
            tempcor1 = 20;
            }

        private void RadioButton_Checked_tcor1minus4(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor1 = 21;
            }

        private void RadioButton_Checked_tcor1minus3(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor1 = 22;
            }

        private void RadioButton_Checked_tcor1minus2(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor1 = 23;
            }

        private void RadioButton_Checked_tcor1minus1(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor1 = 24;
            }

        private void RadioButton_Checked_tcor1nocor(object sender, RoutedEventArgs e)
            {
            tempcor1 = 25;
            }

        private void RadioButton_Checked_tcor1plues1(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor1 = 26;
            }

        private void RadioButton_Checked_tcor1plues2(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor1 = 27;
            }

        private void RadioButton_Checked_tcor1plues3(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor1 = 28;
            }

        private void RadioButton_Checked_tcor1plues4(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor1 = 29;
            }

        private void RadioButton_Checked_tcor1plues5(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor1 = 30;
            }

        private void RadioButton_Checked2_NO_BAT(object sender, RoutedEventArgs e)
            {
            // When a second battery was set, its sensor buttons return to the no-sensor and
            // no-correction choices; then the code and capacity are cleared, so word 2 is written
            // as 0.
            if (vvb2 > 0)
                {
                RBnocursensvvb2.IsChecked = true;
                RBnotempsensvvb2.IsChecked = true;
                RBnocellsensvvb2.IsChecked = true;
                RBnopoprTempsvvb2.IsChecked = true;
                }
            vvb2 = 0;
            ahvvb2.Text = "0";
            }

        private void RadioButton_Checked2_24(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            vvb2 = 2;
            // Help is suspended while the default sensor buttons are checked, so their own hint
            // dialogs do not pop up after the one above; it is restored afterwards.
            byte help_paused = 0;
            if (help == 1)
                {
                help = 0;
                help_paused = 1;
                }
            RBnocursensvvb2.IsChecked = true;
            RBCAN2tempsensvvb2.IsChecked = true; // по умолчанию, если у нас выставлено применять датчики штатных блоков ISA, то мы включаем и показ данных
            RBCAN2cellsensvvb2.IsChecked = true;


            if (help_paused == 1)
                {
                help = 1;
                help_paused = 0;
                }
            }

        private void RadioButton_Checked2_30(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            vvb2 = 3;
            byte help_paused = 0;
            if (help == 1)
                {
                help = 0;
                help_paused = 1;
                }
            RBnocursensvvb2.IsChecked = true;
            RBCAN2tempsensvvb2.IsChecked = true; // по умолчанию, если у нас выставлено применять датчики штатных блоков ISA, то мы включаем и показ данных
            RBCAN2cellsensvvb2.IsChecked = true;


            if (help_paused == 1)
                {
                help = 1;
                help_paused = 0;
                }
            }

        private void RadioButton_Checked2_nmc(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            vvb2 = 4;
            byte help_paused = 0;
            if (help == 1)
                {
                help = 0;
                help_paused = 1;
                }
            RBnocursensvvb2.IsChecked = true;
            RBCAN2tempsensvvb2.IsChecked = true; // по умолчанию, если у нас выставлено применять датчики штатных блоков ISA, то мы включаем и показ данных
            RBCAN2cellsensvvb2.IsChecked = true;


            if (help_paused == 1)
                {
                help = 1;
                help_paused = 0;
                }
            }

        private void RadioButton_Checked2_nca(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            vvb2 = 5;
            byte help_paused = 0;
            if (help == 1)
                {
                help = 0;
                help_paused = 1;
                }
            RBnocursensvvb2.IsChecked = true;
            RBCAN2tempsensvvb2.IsChecked = true; // по умолчанию, если у нас выставлено применять датчики штатных блоков ISA, то мы включаем и показ данных
            RBCAN2cellsensvvb2.IsChecked = true;


            if (help_paused == 1)
                {
                help = 1;
                help_paused = 0;
                }
            }

        private void RadioButton_Checked2_lifepo4(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            vvb2 = 6;
            byte help_paused = 0;
            if (help == 1)
                {
                help = 0;
                help_paused = 1;
                }
            RBnocursensvvb2.IsChecked = true;
            RBCAN2tempsensvvb2.IsChecked = true; // по умолчанию, если у нас выставлено применять датчики штатных блоков ISA, то мы включаем и показ данных
            RBCAN2cellsensvvb2.IsChecked = true;


            if (help_paused == 1)
                {
                help = 1;
                help_paused = 0;
                }
            }

        private void RadioButton_Checked2_No_cur_sensor(object sender, RoutedEventArgs e)
            {
            cur2 = 0;
            }

        private void RadioButton_Checked2_cur1lbc(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея и она имеет подключеный датчик тока, а датчик тока основной батарее не перенесен и учитывает только ток основной батареи.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            cur2 = 1;
            }

        private void RadioButton_Checked2_cur1shunt(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея и она имеет подключеный датчик тока, а датчик тока основной батарее не перенесен и учитывает только ток основной батареи.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            cur2 = 3;
            }

        private void RadioButton_Checked2_No_t_sensor(object sender, RoutedEventArgs e)
            {
            temp2 = 0;
            }

        private void RadioButton_Checked2_temp1can2(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея и она не имеет подключеных датчик температуры или вообще не имеет блока LBC. Внимание,если LBC дополнительной батаре не имеет датчиков температуры, то может не происходить ее балансировка!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            temp2 = 1;
            }

        private void RadioButton_Checked2_temp1can3(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея и она имеет подключеные датчик температуры.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            temp2 = 2;
            }

        private void RadioButton_Checked2_No_c_sensor(object sender, RoutedEventArgs e)
            {
            cells2 = 0;
            }

        private void RadioButton_Checked2_cells1can2(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея, но она не имеет блока LBC. Внимание, если батарея не имеет блока LBC, то она может привести к пожару!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            cells2 = 1;
            }

        private void RadioButton_Checked2_cells1can3(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена доплонительная батарея.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            cells2 = 2;
            }

        private void RadioButton_Checked2_tcor1minus5(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor2 = 20;
            }

        private void RadioButton_Checked2_tcor1minus4(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor2 = 21;
            }

        private void RadioButton_Checked2_tcor1minus3(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor2 = 22;
            }

        private void RadioButton_Checked2_tcor1minus2(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor2 = 23;
            }

        private void RadioButton_Checked2_tcor1minus1(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor2 = 24;
            }

        private void RadioButton_Checked2_tcor1nocor(object sender, RoutedEventArgs e)
            {
            tempcor2 = 25;
            }

        private void RadioButton_Checked2_tcor1plues1(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor2 = 26;
            }

        private void RadioButton_Checked2_tcor1plues2(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor2 = 27;
            }

        private void RadioButton_Checked2_tcor1plues3(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor2 = 28;
            }

        private void RadioButton_Checked2_tcor1plues4(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor2 = 29;
            }

        private void RadioButton_Checked2_tcor1plues5(object sender, RoutedEventArgs e)
            {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена нештатные датчики температуры, которые требуют корректировки температуры!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            tempcor2 = 30;
            }



        private void Help_Cheked(object sender, RoutedEventArgs e)
            {
            // loadingState is true while LoadState restores the checkbox, so restoring it neither
            // shows a dialog nor changes help; LoadState sets help itself at the end.
            if (loadingState) return;   // из LoadState — не показывать
            help = 1;
           }

        private void Help_Uncheked(object sender, RoutedEventArgs e)
            {
            if (loadingState) return;  // тихо
            help = 0;
            MessageBox.Show("После того, как убрали галочку, больше не будут приходить сообщения с подскзками.", "", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        private void RadioButton_isol_off(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, вы выключаете тест изоляции и в случае неисправности не будет ошибки на приборной панели. Это может привести к поражению электрическим током или пожару!!!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            isol = 0;
        }
        private void RadioButton_isol_can2(object sender, RoutedEventArgs e)
        {
            isol = 1;
        }

        private void RadioButton_isol_can3(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если у вас установлена дополнительная батарея с блоком LBC в котором работает тест изоляции, но в этом случае обязательно требуется модификация блока LBC основной батареи!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            isol = 2;
        }

        private void RadioButton_cellup43(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если в описание ячеек указано допустимое напряжение ячейки более 4.25 вольта!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            // cellUp codes are not ordered by voltage: 80, 30, 10, 0, 201 and 203 for the six
            // choices; word 16 carries the code as it is.
            cellUp = 80;
        }
        private void RadioButton_cellup425(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если в описание ячеек указано допустимое напряжение ячейки более 4.2 вольта!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            cellUp = 30;
        }

        private void RadioButton_cellup423(object sender, RoutedEventArgs e)
        {
            cellUp = 10;
        }

        private void RadioButton_cellup42(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только если не собираетесь заряжать батарею больше 401 вольт общего напряжения, даже если в описание вашей ячейки написано 4.2 вольта, то вам нужно выбрать 4.23!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            cellUp = 0;
        }
        private void RadioButton_cellup418(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только для штатных батарей 24ка и 30ка.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            cellUp = 201;
        }
        private void RadioButton_cellup416(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт,не стоит даже если у вас батарей 24ка и 30ка, из-за этого можно не зарядить батарею больше 392 вольта!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            cellUp = 203;
        }

        private void RadioButton_celldw3(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только в случае очень слабой батареи. Может приводить к преждевременной остановки автомобиля, лучше выбрать вариант 2.8  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            // The fixed minimum choices store 100 or 80 and switch off the custom path in
            // Calc_for_send.
            cellDown = 100;
            customcelldw = 0;
        }

        private void RadioButton_celldw28(object sender, RoutedEventArgs e)
        {
            cellDown = 80;
            customcelldw = 0;
        }
        private void RadioButton_celldwOTHER(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! выбираем данный пункт, только в случае, если вы уверены в том что вы делаете. Чрезмерно низкий уровень может привести к вздутию и выхода из строя высоковольтной батареи. Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            // Same conversion as in Calc_for_send: 2500 gives (2500 - 2000) / 10 = 50, and
            // anything under 2000 gives 80.
            uint cc = Convert.ToUInt16(cellminother.Text);
            if (cc >= 2000)
            {
                cc -= 2000;
            }
            else
            {
                cc = 800;
            }
            cc /= 10;
            cellDown = (byte)cc;
            customcelldw = 1;
        }

        private void RadioButton_carge8080(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка меняет уровень, до которого заряжается автомобиль, в случае постановки <галочки> до 80%, если оставить этот вариант, то автомобиль зарядится до 80 +/-2%. Рекомендуется использовать вариант 90%  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            // ch80to is also the percent index into the curve: calk_alvolt uses point ch80to / 2,
            // e.g. 80 gives point 40.
            ch80to = 80;
        }
        private void RadioButton_carge8086(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка меняет уровень, до которого заряжается автомобиль, в случае постановки <галочки> до 80%, если оставить этот вариант, то автомобиль зарядится до 86 +/-2% Рекомендуется использовать вариант 90%  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            ch80to = 86;
        }

        private void RadioButton_carge8090(object sender, RoutedEventArgs e)
        {
            ch80to = 90;
        }
        private void RadioButton_carge8096(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка меняет уровень, до которого заряжается автомобиль, в случае постановки <галочки> до 80%, если оставить этот вариант, то автомобиль зарядится до 96 +/-2% Рекомендуется использовать вариант 90%  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            ch80to = 96;

        }

        private void PoT_ADC_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка включает функцию изменения мощности заряда и разряда автомобиля, путем умножения на значение, которое считывается с аналогового входа, убедитесь, что ваша комплектация устройства поддерживает эту функцию, а так же в том, что вы понимаете, что делаете. Данная функция нужна, в основном, для того что бы автомобиль принимал заряд больше, чем рассчитывет устройство при холодной батарее, а так же для того, чтобы ограничить мощность заряда, если времени на сессию достаточно и нет желания излишне нагревать батарею, особенно перед дальней дорогой.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            potADC = 1;
        }
        private void PoT_ADC_off(object sender, RoutedEventArgs e)
        {
            potADC = 0;
        }

        private void revers333_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка нужна в том случае, если неправильно установлен кастомный датчик тока и показывает ток в обратном направление! Не применима к штатным датчикам тока, так как они не семетричные.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            revers_cur333 = 1;
        }

        private void revers333_off(object sender, RoutedEventArgs e)
        {
            revers_cur333 = 0;
        }


        private void superecco_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка включает режим при помощи которого можно выключать рекуперацию на трассе. Если данный флажок установлен, то при движение автомобиля в положение D, если на 3 секунды включить N, а потом вернуть на D, то рекуперация в течение короткого времени исчезнет, таким же способом ее можно вернуть, перед торможением.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            supereco = 1;
        }

        private void superecco_off(object sender, RoutedEventArgs e)
        {
            supereco = 0;

        }

        private void BIC_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка включает BIC бмс,не включайте эту функцию если используете штатный блок LBC.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            BIC_set = 1;
        }

        private void BIC_off(object sender, RoutedEventArgs e)
        {
            BIC_set = 0;

        }
        private void stop_SOH_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка выключает расчет SOH. Причины для этого могут быть разные, например неисправный датчик тока, или 4wd, где второй мотор мимо датчика тока, или неправильная кривая напряжений, которая не подходит под данную батарею.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            stopsoh = 1;
        }

        private void stop_SOH_off(object sender, RoutedEventArgs e)
        {
            stopsoh = 0;

        }

        private void stop_powtodush_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка включает отображение возможной отдаваемой мощности от 0 до 240 кВт, БАРАМИ SOH на приборной панели при включенном положение D или B, если включено другое положение кулисы, то будen отображаться \"палочки\" здоровья  нужно для 4WD.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            pow_dush = 1;

        }

        private void stop_powtodush_off(object sender, RoutedEventArgs e)
        {
            pow_dush = 0;

        }
        private void stop_HX_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка выключает расчет HX. Причины для этого могут быть разные, например неисправный датчик тока, или 4wd, где второй мотор мимо датчика тока, или неправильная кривая напряжений, которая не подходит под данную батарею.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            stophx = 1;

        }

        private void stop_HX_off(object sender, RoutedEventArgs e)
        {
            stophx = 0;

        }
        private void stop_recup_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка выключает рекуперацию полностью. Не знаю зачем, но просили эту функцию)  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            stoprecup = 1;

        }

        private void stop_recup_off(object sender, RoutedEventArgs e)
        {
            stoprecup = 0;

        }

        private void slow_recup_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Данная настройка делает рекуперацию на холодной машине очень маленькой. Считаю функцию ненужной, но просили!  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            slowrecup = 1;

        }

        private void slow_recup_off(object sender, RoutedEventArgs e)
        {
            slowrecup = 0;

        }

        private void heter_on(object sender, RoutedEventArgs e)
        {
            heteron = 1;

        }

        private void heter_off(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Даже если у вас нет подогрева батареи, то эта функция на работу не повлияет и мешать не будет. Рекомендую оставить.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            heteron = 0;
        }

        private void stop_shim_heter_on(object sender, RoutedEventArgs e)
        {
            stopshimheret = 1;
        }


        private void stop_shim_heter_off(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Внимание! если подогрев управлется при помощи реле, то убирать это флаг нельзя, это приведет к частой смене состояний реле и очень быстрому его выходу из строя. Данный флаг можно убрать, только если подогрев управляется ИГБТ модулем.   Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            stopshimheret = 0;
        }

        private void stop_ori_heter_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Включение данного флаг включает игнор, на требование штатного блока LBC включить режим подогрева батареи, это нужно при установки блока LBC с американского авто на автомобиль, где раньше небыло подогрева, этот флаг не помешает работе галочек выше.  Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            stoporiheter = 1;

        }

        private void stop_ori_heter_off(object sender, RoutedEventArgs e)
        {
            stoporiheter = 0;
        }



        private void passive_heter_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Включение данного флага, активирует режим подогрева батареи, во время стоянки. Если функция активирована и автомобиль находится на стоянке, уровень его заряда привышает 30%, то происходит проверка температуры батареи, один раз в час, если температура максимального датчика на 2 градуса меньше температуры park, то активируется подогрев. Если же автомобиль подключен к зарядной станции AC, и она в рабочем состояние, но зарядка уже завершена или таймер заряда не позволяет ей пока активироваться, то температура батареи будет проверятся каждый час, при снижение максимального датчика ниже на 2 градуса настройки plugin, включется подогрев и будет компенсировать подогрев из сети и стараться удержать тот же уровень заряда, при условие, что батарея заряжена больше 5%, если во время сессии подогрева исчезнет внешнее питание, то подогрев пойдет по алгоритму отсутствия подключения к зарядной станции. Не забудьте указать мощность подогревателя в ватах, для более корректной работы компенсации питания из сети при подогреве plugin и для более быстрого расчета температуры подогрева в redy (он расчитывается автоматически, обеспечивая максимальную эффективность).    Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            pasiveheter = 1;
        }
        private void passive_heter_off(object sender, RoutedEventArgs e)
        {
            pasiveheter = 0;
        }
        private void rear_mot_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Вы активировали полный привод. в следующей графе нужно указать, процентное соотношение заднего мотора, тоесть если указать 100, то будет 50/50 при условии что моторы одинаковые, если указать 130,то будет больше на зад, как это и должно быль, в следующей графе нудно указать рекуперацию заднего мотора, не стоит делать больше 60. Обратите внимание, что ваше устройство должно иметь 3й кан и настройки setup VVB2 должны иметь состояние по умолчанию, тоесть: 0, NO BAT, No sensor, No sensor, No sensor, no cor...   Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            // Enabling the rear motor clears the second battery, so word 2 is written as 0; the
            // second-battery buttons are reset only if one was set.
            rearmotor = 1;
            if (vvb2 > 0)
                {
                RBnoBATvvb2.IsChecked = true;
                RBnocursensvvb2.IsChecked = true;
                RBnotempsensvvb2.IsChecked = true;
                RBnocellsensvvb2.IsChecked = true;
                RBnopoprTempsvvb2.IsChecked = true;

                }
            vvb2 = 0;
            ahvvb2.Text = "0";
        }

        private void rear_mot_off(object sender, RoutedEventArgs e)
        {
            rearmotor = 0;
        }
        private void em61_on(object sender, RoutedEventArgs e)
        {
            if (help == 1) { System.Windows.MessageBox.Show("Если мотор, установленый сзади em61, тоесть от 1го поколения ZE0, то галочку оставляем, если же установлен EM57, от aze0 или ze1, то уберите ее!   Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            em61zeo = 1;
        }

        private void em61_off(object sender, RoutedEventArgs e)
        {
            em61zeo = 0;
        }





        private void RadioButton_diagram24(object sender, RoutedEventArgs e)
        {
            // Each preset handler copies its table into volt_percent, records its code for word 27
            // and shows the curve, which also resets startV to 550 and recomputes the totals.
            for(int i = 0; i < 51; i++) 
                {
                    volt_percent[i] = volt_percent24[i];
                }
            diagram_num = 10;
            krivTodispl();
            diagramcustom = 0;
        }
        private void RadioButton_diagram30(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 51; i++)
            {
                volt_percent[i] = volt_percent30[i];
            }
            diagram_num = 14;
            krivTodispl();
            diagramcustom = 0;
        }
        private void RadioButton_diagram40(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 51; i++)
            {
                volt_percent[i] = volt_percent40[i];
            }
            diagram_num = 20;
            krivTodispl();
            diagramcustom = 0;
        }
        private void RadioButton_diagramcatl(object sender, RoutedEventArgs e)
            {
            for (int i = 0; i < 51; i++) { volt_percent[i] = volt_percentcatl[i]; }
            diagram_num = 0;
            krivTodispl();
            diagramcustom = 0;
            }
        private void RadioButton_diagramcatl43(object sender, RoutedEventArgs e)
            {
            for (int i = 0; i < 51; i++) { volt_percent[i] = volt_percentcatl43[i]; }
            diagram_num = 1;
            krivTodispl();
            diagramcustom = 0;
            }

        private void RadioButton_diagramlg42(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 51; i++)
            {
                volt_percent[i] = volt_percent42lg[i];
            }
            diagram_num = 3;
            diagramcustom = 0;
            krivTodispl();
        }
        private void RadioButton_diagramlg43(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 51; i++)
            {
                volt_percent[i] = volt_percent43lg[i];
            }
            diagram_num = 4;
            krivTodispl();
            diagramcustom = 0;
        }
        private void RadioButton_diagramcustom(object sender, RoutedEventArgs e)
        {
            // Custom mode seeds volt_percent from the catl table but does not redraw the boxes, so
            // they keep their current values; Calc_for_send reads them because diagramcustom is 1.
            diagramcustom = 1;
            for (int i = 0; i < 51; i++)
            {
                volt_percent[i] = volt_percentcatl[i];
            }
            diagram_num = 30;
            if (help == 1) { System.Windows.MessageBox.Show("Если выбран данный вариант, то кривая в виде значения от 0 до 255 (если это значение прибавить к start napr и поделить все это на 2 то получится напряжение)  каждые 2%, тоесть 0 2 4.....   Если мешают советы, уберите галочку Help.", "", MessageBoxButton.OK, MessageBoxImage.Information); }
        }

        private void Button_Default(object sender, RoutedEventArgs e)
        {
            byte help_paused = 0;
            // Help is suspended while the defaults are applied, so the many Checked handlers show
            // no hints.
            if (help == 1) { help = 0; help_paused = 1; }
            ahvvb.Text = "180";
            RBnmcBATvvb1.IsChecked = true;
            RBcan2lbcCURvvb1.IsChecked = true;
            RBcan2tempvvb1.IsChecked = true;
            RBcan2cellvvb1.IsChecked = true;
            RBcortempvvb1.IsChecked = true;

            RBnoBATvvb2.IsChecked = true;
            RBnocursensvvb2.IsChecked = true;
            RBnotempsensvvb2.IsChecked = true;
            RBnocellsensvvb2.IsChecked = true;
            RBnopoprTempsvvb2.IsChecked = true;

            vvb2 = 0;
            ahvvb2.Text = "0";
            pwr.Text = "254";
            Dis.Text = "200";
            Powplues.Text = "0";
            RBisolCan2.IsChecked = true;

            plues100.Text = "30";
            plues80.Text = "25";
            RBcelmax423.IsChecked = true;
            RBcelmin280.IsChecked = true;
            RBcharge8090.IsChecked = true;

            PoT_ADC.IsChecked = false;
            revers_333.IsChecked = false;
            superECO.IsChecked = false;
            stopSOH.IsChecked = false;
            stopHX.IsChecked = false;
            stopRECUP.IsChecked = false;
            slowRECUP.IsChecked = false;
            heter_valid.IsChecked = true;
            stop_shim_heter.IsChecked = true;
            stop_ori_heter.IsChecked = false;
            passive_heter.IsChecked = false;
            park_t.Text = "2";
            plugin_t.Text = "10";
            heterWt.Text = "200";
            rear_mot_flag.IsChecked = false;
            rear_mot_em61.IsChecked = false;
            pwr_4wd.Text = "100";
            recup_4wd.Text = "20";
            SOH.Text = "100";
            HX.Text = "100";
            Qcs.Text = "0";
            L1L2s.Text = "0";
            startV.Text = "550";
            RBcatl.IsChecked = true;

            BIC.IsChecked = false;
            pwr_dush.IsChecked = false;
            diagramcustom = 0;
            // The curve is loaded directly as well: if RBcatl was already checked, setting it
            // again raises no Checked event.
            for(int i = 0; i < 51; i++ )
                {
                volt_percent[i] = volt_percentcatl[i];
                }
            diagram_num = 0;
            krivTodispl();
                diagramcustom = 0;


            RBbatidRussia.IsChecked = true;

            if (help_paused == 1) {
                help = 1; help_paused = 0;
            }

        }

        private void Button_Load_files(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first line of the file is read; Save writes the whole image on one
                // line.
                file_line = "";
                // Загрузка данных
                using (System.IO.StreamReader sr = System.IO.File.OpenText(seting_fileneme))
                    {
                        file_line = sr.ReadLine();
                    }
                // Captures 82 word-character groups, each followed by a comma, the layout
                // Calc_for_send writes. A line that does not hold 82 such values gives no match,
                // so stm_flash is left as it was and the panel is redrawn from it.
                Regex data_regex = new Regex(@"(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),(\w*),", RegexOptions.Compiled);
                MatchCollection data_matches = data_regex.Matches(file_line);
                for (int i = 0; i < data_matches.Count; i++)
                    {
                        for (int n = 0; n < 82; n++)
                        {
                            // Each value is parsed as a decimal and stored as an unsigned number;
                            // a value that does not parse or fit throws and stops the load in the
                            // catch.
                            decimal val = Convert.ToDecimal(data_matches[i].Groups[n + 1].Value);
                            stm_flash[n] = (int)Convert.ToUInt32(val);
                            stm_flash[81] *= 100;

                        }
                    }


                // Unpacked twice for the same reason as after a device read: the second pass
                // restores controls that Checked handlers changed during the first.
                discrept_fromstring_tosetup(0);
                discrept_fromstring_tosetup(0);
                calk_alvolt();
                }
            catch (Exception ex)
                {
                LogMsg("Ошибка загрузки файла: " + ex.Message);
                }
            }

        private void Button_Save_files(object sender, RoutedEventArgs e)
        {
            try
            {
                // CreateSubdirectory also creates the intermediate stm folder; the resulting path
                // must match seting_fileneme.
                string chmain = "C:\\canbrige";
                string chsubdir = "stm\\seting";

                DirectoryInfo di = new DirectoryInfo(chmain);
                if (!di.Exists)
                    {
                        di.Create();
                    }
                di.CreateSubdirectory(chsubdir);

                // запись данных в файл seting
                Calc_for_send();

                // Reached only if Calc_for_send did not throw, so a box that fails to parse leaves
                // the old file in place and skips the success message.
                CreatBinaryFilestring(seting_fileneme,
                        (setupsetingString));
                System.Windows.MessageBox.Show("Данные сохранены в C:\\canbrige\\stm\\seting", "",
                                                            MessageBoxButton.OK, MessageBoxImage.Information);

                calk_alvolt();
            }
            catch (Exception ex)
                {
                LogMsg("Ошибка сохранения файла: " + ex.Message);
                }
        }

        private void Find_COMports(object sender, RoutedEventArgs e)
        {
            FilLComPorts();
        }

        private void SET_COMports(object sender, RoutedEventArgs e)
        {

            try
            {
                int n = 0;
                // Проверим порты
                ports = SerialPort.GetPortNames();
                string answer;
                int comport_find_flag = 0;
                // The selected name is checked against a fresh port list; no selection throws here
                // and ends in the catch.
                string comString = comPortSelectBox.SelectedItem.ToString();
                for (int i = 0; i < ports.Length; i++)
                {
                    if (ports[i] == comString)
                    {
                        comport_find_flag = 1;
                        break;
                    }
                }
                if (comport_find_flag == 1)
                    {
                        ConnectButton.IsEnabled = false;
                        DisconnectButton.IsEnabled = true;
                        ReadButton.IsEnabled = true;
                        WriteButton.IsEnabled = true;
                        Default_BR.IsEnabled = true;
                        // The buttons are enabled before the port opens; the catch turns them back
                        // if opening or the adapter setup fails.
                        readThread = new Thread(Read);

                        _serialPort = new SerialPort();
                        // параметры
                        _serialPort.PortName = comString; //Задаем имя COM -порта
                        // 38400 baud with 500 ms read and write timeouts; the read timeout bounds
                        // the ReadLine in Read.
                        _serialPort.BaudRate = 38400;  // скоросить 38400
                        _serialPort.ReadTimeout = 500;
                        _serialPort.WriteTimeout = 500;
                        //открываем  КОМ-порт
                        _serialPort.Open();
                        readThread.Start();
                        // Read runs once and must end before the init commands, so that it takes
                        // none of their replies.
                        readThread.Join();


                        Thread.Sleep(100);

                        // системные команды  запуска ELM327
                        if (n == 0)
                            {
                                // Each step after ATE0 runs only if the step before it got a reply
                                // ending in the adapter's '>' prompt, so a missing prompt skips
                                // all later steps. A null reply makes EndsWith throw, which the
                                // catch handles by disconnecting.
                                answer = writeELM("ATE1\r"); // включаем ECHO
                                if (answer.EndsWith(">")) { n++; }
                            }

                        if (n == 1)
                            {
                                // ATZ resets the adapter; it and ATE0 advance n without checking
                                // the reply.
                                answer = writeELM("ATZ\r");
                                n++;
                            }

                        if (n == 2)
                            {
                                answer = writeELM("ATE0\r"); //выключаем echo
                                n++;
                            }

                        if (n == 3)
                            {
                                // ATL0 turns off line feeds after replies and ATI asks for the
                                // adapter's identity; the STI and VTVERS steps below likewise need
                                // the prompt.
                                answer = writeELM("ATL0\r");
                                if (answer.EndsWith(">")) { n++; }
                            }

                        if (n == 4)
                            {
                                answer = writeELM("ATI\r");
                                if (answer.EndsWith(">")) { n++; }
                            }

                        if (n == 5)
                            {
                                answer = writeELM("STI\r");
                                if (answer.EndsWith(">")) { n++; }
                            }

                        if (n == 6)
                            {
                                answer = writeELM("VTVERS\r");
                                if (answer.EndsWith(">")) { n++; }
                            }


                        // settings send message
                        if (n == 7)
                            {
                                // ATSP6 selects protocol 6 (CAN, 11-bit IDs, 500 kbaud); ATH1
                                // shows headers, so replies carry the 7BB ID the readers look for;
                                // ATS0 removes spaces, so each frame is one hex run.
                                answer = writeELM("ATSP6\r");
                                if (answer.EndsWith(">")) { n++; }
                            }
                        if (n == 8)
                            {
                                answer = writeELM("ATH1\r");
                                if (answer.EndsWith(">")) { n++; }
                            }
                        if (n == 9)
                            {
                                answer = writeELM("ATS0\r");
                                if (answer.EndsWith(">")) { n++; }
                            }
                        if (n == 10)
                            {
                                // ATCAF0 turns off automatic CAN formatting, so request strings
                                // are sent as raw data bytes and replies show every data byte.
                                answer = writeELM("ATCAF0\r");
                                if (answer.EndsWith(">")) { n++; }
                            }

                        // adress
                        if (n == 11)
                            {
                                // ATSH sets the ID of sent frames and ATFCSH the ID of flow
                                // control frames; ATFCSD sets the flow control data and ATFCSM1
                                // makes the adapter use these user values.
                                answer = writeELM("ATSH797\r");
                                if (answer.EndsWith(">")) { n++; }
                            }

                        if (n == 12)
                            {
                                answer = writeELM("ATFCSH797\r");
                                if (answer.EndsWith(">")) { n++; }

                            }
                        if (n == 13)
                            {
                                answer = writeELM("ATFCSD30000A\r");
                                if (answer.EndsWith(">")) { n++; }
                            }
                        if (n == 14)
                            {
                                answer = writeELM("ATFCSM1\r");
                                if (answer.EndsWith(">")) { n++; }
                            }

                        if (n == 15)
                            {
                                // The second ATSH and ATFCSH replace the 797 values, so requests
                                // go out with ID 79B; reaching the end sets n back to 0.
                                answer = writeELM("ATSH79B\r");
                                if (answer.EndsWith(">")) { n++; }
                            }

                        if (n == 16)
                            {
                                answer = writeELM("ATFCSH79B\r");
                                if (answer.EndsWith(">")) { n = 0; }
                            }


                        // ATRV asks the adapter for its supply voltage; the reply is shown in the
                        // log after the connected text.
                        answer = "Connected OK\n " + writeELM("ATRV\r");

                        LogBox.Text = (Convert.ToString(answer) +"\n"); //Выводим информацию 
                    
                    }
                else
                    {
                        System.Windows.MessageBox.Show("Выбраный порт вне диапазона", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            catch (Exception i)
                {
                MessageBox.Show("Ошибка подключения к порту: " + i.Message);
                // Closes the port opened above, so that Connect can open it again.
                DIS_COMports(sender, e);
                ConnectButton.IsEnabled = true;
                DisconnectButton.IsEnabled = false;
                ReadButton.IsEnabled = false;
                WriteButton.IsEnabled = false;
                Default_BR.IsEnabled = false;
                }

        }

        private void DIS_COMports(object sender, RoutedEventArgs e)
        {
            try
                {
                // Buttons return to their disconnected state first, so the UI is reset even if
                // closing the port fails.
                ConnectButton.IsEnabled = true;
                DisconnectButton.IsEnabled = false;
                ReadButton.IsEnabled = false;
                WriteButton.IsEnabled = false;
                Default_BR.IsEnabled = false;
                // останавливаем поток чтения и закрываем порт
                try
                    {
                    // readThread was joined at connect, so it is normally no longer alive here;
                    // any exception from stopping it is ignored.
                    if (readThread != null && readThread.IsAlive)
                        {
                        readThread.Abort();
                        readThread.Join(500);
                        }
                    }
                catch { }
                readThread = null;
                if (_serialPort != null && _serialPort.IsOpen)
                    {
                    _serialPort.Close();
                    }
                // With the port set to null, writeELM logs that it is not open and returns null
                // until the next connect.
                _serialPort = null;
            }
            catch (Exception e1)
                {
                LogMsg("Ошибка отключения порта: " + e1.Message);
                }
        }

        private void Factory_reset_br(object sender, RoutedEventArgs e)
        {
            // Nothing is sent unless the user answers Yes.
            if (MessageBox.Show("Внимание! Данное действие произведет запрет, на использование настроеной конфигурации и после отключения питания и повторного его подключения устройство будет использовать заводские настройки, но при нажатие кнопки Read ELM, данные могут отличаться от заводских настроек ", "Вернуть заводские настройки?",
                                             MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {

                // Reset request checked with the same echo rule as in WriteData, after a bare
                // 065e11CB whose reply is ignored.
                string request = "065E11CBFFFF1234";
                string answer = "";
                int answer_ok = 1;
                writeELM("065e11CB\r");
                Thread.Sleep(300);
                answer = writeELM(request + "\r");

                if (answer != null)
                {
                    Regex g = new Regex(@"7BB(\w*)", RegexOptions.Compiled);
                    MatchCollection ma = g.Matches(answer);
                    if (ma.Count > 0)
                    {
                        if (request != ma[0].Groups[1].Value)
                        {
                            answer_ok = 0;
                        }
                    }
                    else
                    {
                        answer_ok = 0;
                    }
                }
                else
                {
                    answer_ok = 0;
                }

                Thread.Sleep(300);
                if (answer_ok == 1)
                {
                    LogBox.Text = "OK";
                    MessageBox.Show("Сброс произведен", "",
                                                MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("ОШИБКА! попробуйте повторить, если не получается, то попробуйте заново подключится или переподключить ELM", "",
                                                MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void Read_COMports(object sender, RoutedEventArgs e)
        {
            // second_read is re-armed for each user read; discrept_fromstring_tosetup uses it only
            // when called with com 1.
            second_read = 1;
            Read_COMports_f();
            test_diagram(0);
            // Copies the freshly read curve boxes into volt_percent and recomputes the two totals.
            calk_alvolt();

        }

        private void WRite_COMports(object sender, RoutedEventArgs e)
        {
            LogBox.Text = "";
            popitki_flash = 3;
            // WriteData returns 1 only when every word's echo matched; an error in Calc_for_send
            // returns 0 without sending anything.
            int write_ok = WriteData();
            calk_alvolt();
            if (write_ok == 1)
                {
                MessageBox.Show("Запись завершена", "",
                                                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            else
                {
                MessageBox.Show("ОШИБКА! попробуйте повторить, если не получается, то попробуйте заново подключится или переподключить ELM", "",
                                                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        // ═══════════════════════════════════════════════════════
        // СОХРАНЕНИЕ/ВОССТАНОВЛЕНИЕ ВСЕГО СОСТОЯНИЯ
        // Ставите галочку — уходите — возвращаетесь — всё на месте
        // ═══════════════════════════════════════════════════════
        string stateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seting");
        /// <summary>
        /// stateLoaded stays false until LoadState finishes, so SaveState cannot overwrite the file
        /// with the controls of a window that has not been restored yet.
        /// </summary>
        bool stateLoaded = false;
        /// <summary>
        /// Set while one background save is pending, so a burst of changes causes a single write.
        /// </summary>
        bool stateSaveQueued = false;
        /// <summary>
        /// Initialised with the field declarations, which run before the constructor body, so it
        /// exists when the constructor binds it.
        /// </summary>
        ObservableCollection<string> comPorts = new ObservableCollection<string>();
        /// <summary>
        /// True during LoadState; the save, help and validation handlers return early while it is
        /// set.
        /// </summary>
        bool loadingState = false;  // флаг чтобы не сохранять во время загрузки
        /// <summary>
        /// Chooses what Calc_for_send writes into words 76 to 79; changed by the ID radio buttons
        /// and by discrept_fromstring_tosetup.
        /// </summary>
        byte batidmode = 0; // 0 = Русская, 1 = кастомная
        private void InitStatePersistence()
            {
            // Hooks are attached before LoadState runs, but SaveState ignores the changes
            // LoadState makes because loadingState is set; once stateLoaded is true, later edits
            // are saved.
            Loaded += delegate {
                HookStateEvents();
                LoadState();
                };
            // Closing writes the file at once instead of queueing it on the dispatcher.
            Closing += delegate { SaveStateNow(); };
            }

        private void SaveState()
            {
            if (!stateLoaded || loadingState) return;
            if (stateSaveQueued) return;
            stateSaveQueued = true;

            // Runs at Background priority, after pending input and rendering, so all changes made
            // in one UI pass are written once; write errors are logged.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                stateSaveQueued = false;
                try { WriteStateFile(); }
                catch (Exception ex) { LogMsg("Ошибка сохранения состояния: " + ex.Message); }
            }), DispatcherPriority.Background);
            }

        private void SaveStateNow()
            {
            // Errors while closing are ignored.
            if (!stateLoaded || loadingState) return;
            try { WriteStateFile(); } catch { }
            }

        private void WriteStateFile()
            {
                StringBuilder sb = new StringBuilder();
            // One line per control: Name|T|text for text boxes, Name|R|0 or 1 for radio buttons,
            // Name|C|0 or 1 for checkboxes and Name|S|item text for combo boxes.
            foreach (TextBox tb in FindControls<TextBox>(this))
                if (tb.Name != "LogBox")  // лог не сохраняем
                    sb.AppendLine(tb.Name + "|T|" + tb.Text);
            foreach (RadioButton rb in FindControls<RadioButton>(this))
                sb.AppendLine(rb.Name + "|R|" + (rb.IsChecked == true ? "1" : "0"));
            foreach (CheckBox cb in FindControls<CheckBox>(this))
                sb.AppendLine(cb.Name + "|C|" + (cb.IsChecked == true ? "1" : "0"));
            foreach (ComboBox cmb in FindControls<ComboBox>(this))
                sb.AppendLine(cmb.Name + "|S|" + (cmb.SelectedItem != null ? cmb.SelectedItem.ToString() : ""));

                // Rewrites the whole file each time.
                File.WriteAllText(stateFile, sb.ToString(), System.Text.Encoding.UTF8);
            }

        private void LoadState()
            {
            try
                {
                // With no file the window keeps its initial values and saving is enabled at once.
                if (!File.Exists(stateFile)) { stateLoaded = true; return; }
                loadingState = true;
                help = 0;  // отключаем подсказки чтобы диалоги не всплывали при загрузке
                // help_ starts at 1, so help ends up on unless the file holds a help_mesage line
                // whose value is not 1.
                byte help_ = 1;  // запомним чтобы восстановить после

                string[] lines = File.ReadAllLines(stateFile, System.Text.Encoding.UTF8);
                foreach (string line in lines)
                    {
                    // Lines without two bars are skipped; the value is everything after the second
                    // bar, so it may itself contain bars.
                    int p1 = line.IndexOf("|");
                    if (p1 < 0) continue;
                    int p2 = line.IndexOf("|", p1 + 1);
                    if (p2 < 0) continue;
                    string name = line.Substring(0, p1);
                    string type = line.Substring(p1 + 1, p2 - p1 - 1);
                    string val = line.Substring(p2 + 1);

                    if (name == "help_mesage") help_ = (val == "1") ? (byte)1 : (byte)0;

                    if (type == "T")
                        {
                        TextBox tb = FindName(name) as TextBox;
                        if (tb != null && tb.Name != "LogBox") tb.Text = val;
                        }
                    else if (type == "R")
                        {
                        RadioButton rb = FindName(name) as RadioButton;
                        // Only checked buttons are applied: checking one button of a group clears
                        // the others, so the 0 lines need no action. Each check raises the
                        // button's own Checked handler, which sets the backing fields; help is 0
                        // meanwhile, so no hints appear.
                        if (rb != null && val == "1") rb.IsChecked = true;
                        }
                    else if (type == "C")
                        {
                        CheckBox cb = FindName(name) as CheckBox;
                        if (cb != null) cb.IsChecked = (val == "1");
                        }
                    else if (type == "S")
                        {
                        ComboBox cmb = FindName(name) as ComboBox;
                        // A saved item is selected only if an item with the same text is still in
                        // the list, so a port that has gone stays unselected.
                        if (cmb != null)
                            foreach (object item in cmb.Items)
                                if (item != null && item.ToString() == val) { cmb.SelectedItem = item; break; }
                        }
                    }

                help = help_;  // восстанавливаем
                }
            catch (Exception e) { LogMsg("Ошибка загрузки состояния: " + e.Message); }

            // Reached after errors too, so saving is enabled even when the file could not be read.
            loadingState = false;
            stateLoaded = true;
            }
    // Рекурсивный поиск всех контролов
    public static IEnumerable<T> FindControls<T>(DependencyObject parent) where T : DependencyObject
            {
            // Depth-first walk of the visual tree that yields a match before its descendants; it
            // only finds controls whose visual tree has been built, which is why it is used after
            // Loaded.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
                {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T match = child as T;
                if (match != null) yield return match;
                foreach (T sub in FindControls<T>(child))
                    yield return sub;
                }
            }
    // Повесить обработчики на все контролы
    // Все события вызывают SaveState() (он уже защищён stateLoaded)
    private void HookStateEvents()
            {
            // Attached once at load; every change requests a save, and SaveState drops it until
            // loading is over.
            foreach (TextBox tb in FindControls<TextBox>(this))
                tb.TextChanged += delegate { SaveState(); };
            foreach (RadioButton rb in FindControls<RadioButton>(this))
                {
                rb.Checked += delegate { SaveState(); };
                rb.Unchecked += delegate { SaveState(); };
                }
            foreach (CheckBox cb in FindControls<CheckBox>(this))
                {
                cb.Checked += delegate { SaveState(); };
                cb.Unchecked += delegate { SaveState(); };
                }
            foreach (ComboBox cmb in FindControls<ComboBox>(this))
                cmb.SelectionChanged += delegate { SaveState(); };
            }
    // ═══════════════════════════════════════════════════════
    // ВАЛИДАЦИЯ ВВОДА
    // Запрет ввода букв + диапазоны + чистка при вводе
    // ═══════════════════════════════════════════════════════
    void HookValidation() {
        // Правила для полей: min, max.

        // Кривые напряжений — каждые 2%, 0..255 (байты в STM32)
        for (int k = 0; k <= 50; k += 2) FieldLimits["percent" + k] = new[] { 0, 255 };
        // The two loops add percent0 to percent50, even and odd indices, each limited to one byte
        // (0..255).
        for (int k = 1; k <= 49; k += 2) FieldLimits["percent" + k] = new[] { 0, 255 };
        FieldLimits["startV"] = new[] { 500, 600 };

        // Keys without a matching TextBox are skipped.
        foreach (var kv in FieldLimits) {
            TextBox tb = FindName(kv.Key) as TextBox;
            if (tb == null) continue;

            int min = kv.Value[0], max = kv.Value[1];
            // Only fields whose minimum is below zero accept a minus sign.
            bool neg = min < 0;

            // Фильтр: только цифры. Минус только в полях со знаком и только в начале.
            tb.TextChanged += delegate {
                // Keeps digits and one leading minus; setting Text raises this handler again, and
                // that pass changes nothing.
                if (loadingState) return;
                string s = tb.Text ?? "";
                var sb = new System.Text.StringBuilder(s.Length);
                foreach (char ch in s) {
                    if (ch >= '0' && ch <= '9') sb.Append(ch);
                    else if (neg && ch == '-' && sb.Length == 0) sb.Append(ch);
                }
                string cleaned = sb.ToString();
                if (cleaned != s) {
                    int pos = tb.CaretIndex;
                    tb.Text = cleaned;
                    if (pos <= cleaned.Length) tb.CaretIndex = pos;
                    s = cleaned;
                }
                // Ограничение сверху — только если это УЖЕ введённое значение выходит за max
                // (не трогаем "-" и пустое — дадут выйти за рамки ввода)
                int cur;
                // While typing only the upper bound is enforced, so partial entries such as '-' or
                // a value below min stay until focus leaves; e.g. 4000 typed into heterWt becomes
                // 3000 at once.
                if (int.TryParse(s, out cur) && cur > max) {
                    tb.Text = max.ToString();
                    tb.CaretIndex = tb.Text.Length;
                }
            };

            // При потере фокуса — строгая клиповка в [min, max]
            tb.LostFocus += delegate {
                if (loadingState) return;
                string s = (tb.Text ?? "").Trim();
                int val;
                // On focus loss an empty or unparsable entry becomes min and anything outside the
                // range is clamped, e.g. park_t -20 becomes -9 and heterWt 50 becomes 100.
                if (s == "" || !int.TryParse(s, out val)) { tb.Text = min.ToString(); return; }
                if (val < min) tb.Text = min.ToString();
                else if (val > max) tb.Text = max.ToString();
            };
        }
    }
}
}
