-- Template tables that each device database copies (SELECT * INTO). Dates are kept as text
-- "yyyy/MM/dd HH:mm:ss".
CREATE TABLE base (Date TEXT, OutputPower REAL, ACVolPhaseA REAL, ACVolPhaseB REAL, ACVolPhaseC REAL, ACFrequency REAL, ACOutputCurrentA REAL, ACOutputCurrentB REAL, ACOutputCurrentC REAL, DC1InputVol REAL, DC2InputVol REAL, DC1InputCurrent REAL, DC2InputCurrent REAL, DCBusPositiveVol REAL, DCBusNegativeVol REAL, InternalTemper REAL, HeatSinkTemper REAL, InputPowerA REAL, InputPowerB REAL, TotalOutputPower REAL);
CREATE TABLE TempBase (Date TEXT, Temperature REAL);
CREATE TABLE IllBase (Date TEXT, Illumination REAL);
CREATE TABLE TotalBase (Date TEXT, OutputPower REAL, TotalOutputPower REAL);
