/*
 * Lets the user edit, save and try out three pattern texts, Success, Fail and Pending, each kept
 * as a text file in the executable's folder. When the form loads, each file fills its own box.
 * Save writes the three boxes back to those files, copies them into the successgrammar,
 * failgrammar and pendinggrammar members of Global.f, and closes the form. Each test button passes
 * the Test box text and one pattern to GrammarService.RegexCheck, cuts the result at ';', and
 * shows chosen positions as labelled lines in a message box. Tests read the boxes as they are, so
 * unsaved edits can be tried before saving.
 */
using QrDisplay.Class;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace QrDisplay.Forms
{
    public partial class GrammarSetting : Form
    {
        /// <summary>
        /// InitializeComponent builds the controls and binds the Load, TextChanged and five Click
        /// handlers. The control fields stay null until it has run, so no code may touch them
        /// before this call.
        /// </summary>
        public GrammarSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the three pattern boxes from successgrammar.txt, failgrammar.txt and
        /// pendinggrammar.txt, the same names Save writes, so a saved pattern comes back the next
        /// time the form opens. The Test box is not loaded and starts empty each time.
        /// </summary>
        private void GrammarSetting_Load(object sender, EventArgs e)
        {
            // Each file has its own try, so a missing or unreadable success file leaves only
            // textBox1 empty and the other two still load. Failures are swallowed with no message,
            // so a first run with no files looks the same as saved empty patterns.
            try
            {
                // The path joins StartupPath with a name that starts with a backslash, so the file
                // is looked for in the executable's folder rather than the working folder.
                // ReadAllText returns the whole file, line breaks included, and the multiline box
                // shows them as separate lines.
                string txt = File.ReadAllText(Application.StartupPath + @"\successgrammar.txt");
                // This replaces the box text. Load runs before the user can type, so nothing
                // entered by hand is overwritten.
                textBox1.Text = txt;
            }
            catch { }
            // This read does not depend on the success file. A failure here leaves textBox2 empty
            // but does not affect textBox1 or textBox3.
            try
            {
                string txt = File.ReadAllText(Application.StartupPath + @"\failgrammar.txt");
                textBox2.Text = txt;
            }
            catch { }
            // This is the last of the three reads. The Pending box is filled only if this file can
            // be read.
            try
            {
                string txt = File.ReadAllText(Application.StartupPath + @"\pendinggrammar.txt");
                textBox3.Text = txt;
            }
            catch { }
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Closes without writing anything, so edits made since opening are lost and neither the
        /// files nor Global.f change.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Saves all three pattern boxes, first to disk and then into Global.f. The form closes
        /// only if every step succeeds.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // One try covers every step, so the first exception skips all later ones. Example: if
            // failgrammar.txt cannot be written, successgrammar.txt already holds the new text,
            // while pendinggrammar.txt and all three members of Global.f keep their old values,
            // and the form stays open.
            try
            {
                // WriteAllText creates the file or replaces all of its content, writing UTF-8
                // without a byte order mark. The box text is stored untrimmed, but the test
                // handlers trim it before use, so a pattern with outer spaces or blank lines is
                // tested in a slightly different form than it is saved.
                File.WriteAllText(Application.StartupPath + @"\successgrammar.txt", textBox1.Text.ToString());
                File.WriteAllText(Application.StartupPath + @"\failgrammar.txt", textBox2.Text.ToString());
                // The Pending box is stored in pendinggrammar.txt, the same file Load reads back
                // into textBox3, so the two file names must stay matched.
                File.WriteAllText(Application.StartupPath + @"\pendinggrammar.txt", textBox3.Text.ToString());
                // The in-memory copies are set only after all three writes have returned. Once
                // Save succeeds, the running program and the files hold the same text.
                Global.f.successgrammar = textBox1.Text.ToString();
                Global.f.failgrammar = textBox2.Text.ToString();
                Global.f.pendinggrammar = textBox3.Text.ToString();
                // The confirmation box is modal, so the form closes only after the user dismisses
                // it.
                MessageBox.Show("บันทึกเรียบร้อย");
                Close();
            }
            catch (Exception ex)
            {
                // The form stays open with the edits kept, so the user can deal with the cause and
                // press Save again.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Tries the Success pattern in textBox1 against the sample in textBox4 and lists the
        /// result fields. Nothing is saved, and Global.f is neither read nor changed.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            try
            {
                // The pattern is checked before the sample, so with both boxes empty the user sees
                // the missing-pattern message. Trim makes a box holding only spaces or line breaks
                // count as empty. For example, "  \r\n" trims to "" and control goes to the outer
                // else branch.
                if (textBox1.Text.ToString().Trim() != string.Empty)
                {
                    // Reached only with a non-empty pattern. An empty sample shows the fixed
                    // message in the else branch, and RegexCheck is not called.
                    if (textBox4.Text.ToString().Trim() != string.Empty)
                    {
                        // A new GrammarService is created on every click and used only for this
                        // one call.
                        GrammarService gm = new GrammarService();
                        // Both the sample and the pattern are trimmed before RegexCheck runs. The
                        // result is then cut at every ';', the separator RegexCheck joins its
                        // fields with, into positional fields. Each field is known only by its
                        // position, so a value that contains a ';' moves every later field up one
                        // index, and the labels below then show the wrong data. An empty result still
                        // splits into one empty element, so every field shows blank.
                        string[] split = Regex.Split(gm.RegexCheck(textBox4.Text.ToString().Trim(), textBox1.Text.ToString().Trim()).ToString(), ";");
                        // The text lists fields in a fixed order that is not index order: index 0,
                        // then 21, 22, 24, 25, 26, 27 and 28, then 1 through 20. No line reads
                        // index 23. Each line is a label, '=', and the value at that index.
                        StringBuilder build = new StringBuilder();
                        build.Append("resultService=");
                        // Each index is read in its own try. An index past the end throws
                        // IndexOutOfRangeException for that field only, and the other fields still
                        // print. Example: "A;B;C" splits into three parts, so resultService=A,
                        // queue=B and queue_name=C, and every other label is followed by nothing.
                        try
                        {
                            build.Append(split[0].ToString());
                        }
                        catch
                        {
                            // Appending an empty string adds nothing. The label written before the
                            // try stays, so the line appears with an empty value instead of being
                            // dropped.
                            build.Append("");
                        }
                        // A line break follows every field except the last, so the message box
                        // text ends without a trailing blank line.
                        build.Append(Environment.NewLine);
                        build.Append("message=");
                        try
                        {
                            // Index 21 is the first of the high positions. A result with exactly
                            // 21 parts, indices 0 to 20, leaves message through medrec blank,
                            // while queue through the last patient field are all filled.
                            build.Append(split[21].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("name=");
                        try
                        {
                            build.Append(split[22].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("room=");
                        try
                        {
                            // room reads index 24, so whatever sits at index 23 never appears. A
                            // result needs at least 25 parts before room shows anything.
                            build.Append(split[24].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("appoint=");
                        try
                        {
                            build.Append(split[25].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("HN=");
                        try
                        {
                            build.Append(split[26].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("подразделение=");
                        try
                        {
                            build.Append(split[27].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("medrec=");
                        try
                        {
                            // medrec reads index 28, the highest index used. A result with 29 or
                            // more parts fills every line, and any parts after index 28 are
                            // ignored.
                            build.Append(split[28].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue=");
                        try
                        {
                            // From here the indices run from 1 to 20 in order, right after index
                            // 0. A short result therefore fills these lines first.
                            build.Append(split[1].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue_name=");
                        try
                        {
                            build.Append(split[2].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue_code=");
                        try
                        {
                            build.Append(split[3].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue_status=");
                        try
                        {
                            build.Append(split[4].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("doctor_code=");
                        try
                        {
                            build.Append(split[5].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("clinic_visit=");
                        try
                        {
                            build.Append(split[6].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("инфо_пациент=");
                        try
                        {
                            build.Append(split[7].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_ХЭШ=");
                        try
                        {
                            build.Append(split[8].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_номер_мед_карты=");
                        try
                        {
                            build.Append(split[9].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_имя=");
                        try
                        {
                            build.Append(split[10].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_фамилия=");
                        try
                        {
                            build.Append(split[11].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_отчество=");
                        try
                        {
                            build.Append(split[12].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_дата_рождения=");
                        try
                        {
                            build.Append(split[13].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_email=");
                        try
                        {
                            build.Append(split[14].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_идентификатор_в_лечебном_заведении=");
                        try
                        {
                            build.Append(split[15].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_адрес=");
                        try
                        {
                            build.Append(split[16].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_сотовый_телефон_номер=");
                        try
                        {
                            build.Append(split[17].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_телефон_номер=");
                        try
                        {
                            build.Append(split[18].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_пол=");
                        try
                        {
                            build.Append(split[19].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_национальность=");
                        try
                        {
                            // Index 20 is the last field, and the text ends here without a line
                            // break.
                            build.Append(split[20].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        // This only shows the result. The boxes, files and Global.f are left as
                        // they are, so a test can be repeated as often as needed.
                        MessageBox.Show(build.ToString());
                    }
                    else
                    {
                        // Shown when the sample box is empty or whitespace only. The pattern is
                        // left as it is and RegexCheck is not called.
                        MessageBox.Show("คุณยังไม่เขียนข้อความแจ้งเตือน \r\n แนะนำ 10119,39,สาขาตรวจโรคทั่วไป ผู้ป่วย:ตัวอย่าง ถัดไป คิวของท่านคือ C003 ห้องตรวจ แผนกกระดูก 1,9:15,1234/56,ตรวจนอกสถานที่,1234,ตรวจนอกสถานที่,,,,1,13,0800000000,,,,,,,,,");
                    }
                }
                else
                {
                    // Shown when the Success pattern is empty or whitespace only, before the
                    // sample is looked at.
                    MessageBox.Show("ยังไม่ได้วางตัวแปรเปรียบเทียบ Success");
                }
            }
            catch (Exception ex)
            {
                // The per-field catches cover only indexing. An exception from RegexCheck itself
                // lands here and is shown as its message. So does the NullReferenceException that
                // would come from calling ToString on a null return.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same steps and field positions as button3_Click, but with the Fail pattern from
        /// textBox2. A change to the field list has to be made in all three test handlers to keep
        /// their output the same.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            try
            {
                // Checks the Fail pattern first. Only the pattern box and the missing-pattern
                // message differ from the Success test.
                if (textBox2.Text.ToString().Trim() != string.Empty)
                {
                    // An empty or whitespace-only sample goes to the fixed message below, and
                    // RegexCheck is not called.
                    if (textBox4.Text.ToString().Trim() != string.Empty)
                    {
                        // A fresh service is created per click, as in the Success test.
                        GrammarService gm = new GrammarService();
                        // Same trimming and ';' split as the Success test, so a ';' inside a
                        // value shifts the later fields here in the same way.
                        string[] split = Regex.Split(gm.RegexCheck(textBox4.Text.ToString().Trim(), textBox2.Text.ToString().Trim()).ToString(), ";");
                        StringBuilder build = new StringBuilder();
                        // Same fixed order as the Success test: index 0, then 21, 22 and 24 to 28,
                        // then 1 to 20.
                        build.Append("resultService=");
                        try
                        {
                            build.Append(split[0].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("message=");
                        try
                        {
                            // With a 22-part result, message shows index 21, and every later line
                            // from name to medrec is blank.
                            build.Append(split[21].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("name=");
                        try
                        {
                            build.Append(split[22].ToString());
                        }
                        catch 
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("room=");
                        try
                        {
                            // Index 23 is skipped here too, and room reads 24.
                            build.Append(split[24].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("appoint=");
                        try
                        {
                            build.Append(split[25].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("HN=");
                        try
                        {
                            build.Append(split[26].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("подразделение=");
                        try
                        {
                            build.Append(split[27].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("medrec=");
                        try
                        {
                            build.Append(split[28].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue=");
                        try
                        {
                            // The consecutive run from 1 to 20 starts here, as in the Success
                            // test.
                            build.Append(split[1].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue_name=");
                        try
                        {
                            build.Append(split[2].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue_code=");
                        try
                        {
                            build.Append(split[3].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue_status=");
                        try
                        {
                            build.Append(split[4].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("doctor_code=");
                        try
                        {
                            build.Append(split[5].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("clinic_visit=");
                        try
                        {
                            build.Append(split[6].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("инфо_пациент=");
                        try
                        {
                            build.Append(split[7].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_ХЭШ=");
                        try
                        {
                            build.Append(split[8].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_номер_мед_карты=");
                        try
                        {
                            build.Append(split[9].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_имя=");
                        try
                        {
                            build.Append(split[10].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_фамилия=");
                        try
                        {
                            build.Append(split[11].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_отчество=");
                        try
                        {
                            build.Append(split[12].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_дата_рождения=");
                        try
                        {
                            build.Append(split[13].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_email=");
                        try
                        {
                            build.Append(split[14].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_идентификатор_в_лечебном_заведении=");
                        try
                        {
                            build.Append(split[15].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_адрес=");
                        try
                        {
                            build.Append(split[16].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_сотовый_телефон_номер=");
                        try
                        {
                            build.Append(split[17].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_телефон_номер=");
                        try
                        {
                            build.Append(split[18].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_пол=");
                        try
                        {
                            build.Append(split[19].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_национальность=");
                        try
                        {
                            build.Append(split[20].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        // Shows the Fail result. Nothing is saved.
                        MessageBox.Show(build.ToString());
                    }
                    else
                    {
                        // An empty or whitespace-only sample shows the same fixed message as in
                        // the other two test handlers.
                        MessageBox.Show("คุณยังไม่เขียนข้อความแจ้งเตือน \r\n แนะนำ 10119,39,สาขาตรวจโรคทั่วไป ผู้ป่วย:ตัวอย่าง ถัดไป คิวของท่านคือ C003 ห้องตรวจ แผนกกระดูก 1,9:15,1234/56,ตรวจนอกสถานที่,1234,ตรวจนอกสถานที่,,,,1,13,0800000000,,,,,,,,,");
                    }
                }
                else
                {
                    // Shown when the Fail pattern is empty or whitespace only.
                    MessageBox.Show("ยังไม่ได้วางตัวแปรเปรียบเทียบ Fail");
                }
            }
            catch (Exception ex)
            {
                // Errors from RegexCheck, or from calling ToString on its result, end up here.
                // Indexing errors are already caught per field.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same steps as button3_Click, but with the Pending pattern from textBox3, which is saved
        /// to pendinggrammar.txt.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            try
            {
                // The Pending pattern in textBox3 is checked before the sample, so with both boxes
                // empty the missing-pattern message is the one shown.
                if (textBox3.Text.ToString().Trim() != string.Empty)
                {
                    // With a pattern present, an empty sample leads to the fixed message, and
                    // RegexCheck is not called.
                    if (textBox4.Text.ToString().Trim() != string.Empty)
                    {
                        GrammarService gm = new GrammarService();
                        // Same trimming and ';' split as the other two test handlers. Any result
                        // shorter than 29 parts leaves the trailing fields blank.
                        string[] split = Regex.Split(gm.RegexCheck(textBox4.Text.ToString().Trim(), textBox3.Text.ToString().Trim()).ToString(), ";");
                        StringBuilder build = new StringBuilder();
                        // Labels and indices match the other two handlers line for line, so the
                        // three message boxes can be compared side by side for the same sample.
                        build.Append("resultService=");
                        try
                        {
                            build.Append(split[0].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("message=");
                        try
                        {
                            build.Append(split[21].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("name=");
                        try
                        {
                            build.Append(split[22].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("room=");
                        try
                        {
                            // room again reads 24, and index 23 does not appear.
                            build.Append(split[24].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("appoint=");
                        try
                        {
                            build.Append(split[25].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("HN=");
                        try
                        {
                            build.Append(split[26].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("подразделение=");
                        try
                        {
                            build.Append(split[27].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("medrec=");
                        try
                        {
                            // medrec at 28 is the highest index read here. Parts after it are
                            // ignored.
                            build.Append(split[28].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue=");
                        try
                        {
                            // queue starts the consecutive run from 1 to 20.
                            build.Append(split[1].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue_name=");
                        try
                        {
                            build.Append(split[2].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue_code=");
                        try
                        {
                            build.Append(split[3].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("queue_status=");
                        try
                        {
                            build.Append(split[4].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("doctor_code=");
                        try
                        {
                            build.Append(split[5].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("clinic_visit=");
                        try
                        {
                            build.Append(split[6].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("инфо_пациент=");
                        try
                        {
                            build.Append(split[7].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_ХЭШ=");
                        try
                        {
                            build.Append(split[8].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_номер_мед_карты=");
                        try
                        {
                            build.Append(split[9].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_имя=");
                        try
                        {
                            build.Append(split[10].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_фамилия=");
                        try
                        {
                            build.Append(split[11].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_отчество=");
                        try
                        {
                            build.Append(split[12].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_дата_рождения=");
                        try
                        {
                            build.Append(split[13].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_email=");
                        try
                        {
                            build.Append(split[14].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_идентификатор_в_лечебном_заведении=");
                        try
                        {
                            build.Append(split[15].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_адрес=");
                        try
                        {
                            build.Append(split[16].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_сотовый_телефон_номер=");
                        try
                        {
                            build.Append(split[17].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_телефон_номер=");
                        try
                        {
                            build.Append(split[18].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_пол=");
                        try
                        {
                            build.Append(split[19].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        build.Append(Environment.NewLine);
                        build.Append("patient_национальность=");
                        try
                        {
                            build.Append(split[20].ToString());
                        }
                        catch
                        {
                            build.Append("");
                        }
                        // Shows the Pending result. The boxes, files and Global.f stay as they
                        // are.
                        MessageBox.Show(build.ToString());
                    }
                    else
                    {
                        // Same fixed message as the other test handlers, shown when the sample box
                        // is empty or whitespace only.
                        MessageBox.Show("คุณยังไม่เขียนข้อความแจ้งเตือน \r\n แนะนำ 10119,39,สาขาตรวจโรคทั่วไป ผู้ป่วย:ตัวอย่าง ถัดไป คิวของท่านคือ C003 ห้องตรวจ แผนกกระดูก 1,9:15,1234/56,ตรวจนอกสถานที่,1234,ตรวจนอกสถานที่,,,,1,13,0800000000,,,,,,,,,");
                    }
                }
                else
                {
                    // Shown when the Pending pattern is empty or whitespace only, before the
                    // sample is looked at.
                    MessageBox.Show("ยังไม่ได้วางตัวแปรเปรียบเทียบ Pending");
                }
            }
            catch (Exception ex)
            {
                // Catches errors from RegexCheck or from calling ToString on its result. Per-field
                // index errors never reach this point.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
