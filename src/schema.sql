-- The program's database (QrDisplay.db beside the exe), created on first start.
CREATE TABLE IF NOT EXISTS config (id TEXT, vpa TEXT, invoiceid TEXT, qrstring TEXT, posid TEXT, merchantid TEXT, accesstoken TEXT, qrcodeurl TEXT);
CREATE TABLE IF NOT EXISTS Payment (date TEXT, vpa TEXT, qrstring TEXT, status TEXT, Amount TEXT, fee TEXT, orderid TEXT, tax TEXT, refid TEXT, bankrrn TEXT, response TEXT, invoiceid TEXT, mnoid TEXT, terminalid TEXT, posid TEXT, remark TEXT, configqrstring TEXT, configinvoiceid TEXT, configid TEXT);
-- /getenddatabyorderid reads the end of a payment (status, bank RRN, terminal id) from its Payment row.
CREATE VIEW IF NOT EXISTS emptystring AS SELECT rowid, * FROM Payment;
CREATE TABLE IF NOT EXISTS cloud (date TEXT, sender TEXT, message TEXT, type TEXT, clientid TEXT);
CREATE TABLE IF NOT EXISTS PlayFile (deviceserno TEXT, file TEXT, flag TEXT);
CREATE TABLE IF NOT EXISTS tb_Voice (Text TEXT, VoiceGender TEXT, VoiceAge TEXT, ReadingSpeed INTEGER, VoiceVolume INTEGER, TextFailed TEXT, TextPending TEXT, TextGenerate TEXT, TextWelcome TEXT);
INSERT INTO tb_Voice SELECT 'Received #Amount#', 'Female', 'Adult', 0, 100, 'Payment of #Amount# failed', 'Payment of #Amount# is pending', 'Please pay #Amount#', 'Welcome' WHERE NOT EXISTS (SELECT 1 FROM tb_Voice);
CREATE TABLE IF NOT EXISTS VPA_SETTINGS_QUERY (QR_TEMPLATE_COLUMN TEXT, VPA_COLUMN TEXT, PAYEE_NAME_COLUMN TEXT, REQUIRED_COLUMN TEXT);
