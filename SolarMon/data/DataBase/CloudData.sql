CREATE TABLE InverterData (InverterID INTEGER, LogTime TEXT, OutputPower REAL, ACVolPhaseA REAL, ACVolPhaseB REAL, ACVolPhaseC REAL, ACFrequency REAL, ACOutputCurrentA REAL, ACOutputCurrentB REAL, ACOutputCurrentC REAL, DC1InputVol REAL, DC2InputVol REAL, DC1InputCurrent REAL, DC2InputCurrent REAL, DCBusPositiveVol REAL, DCBusNegativeVol REAL, InternalTemper REAL, HeatSinkTemper REAL, InputPowerA REAL, InputPowerB REAL, TotalOutputPower REAL);
CREATE TABLE InverterDataH (InverterID INTEGER, LogTime TEXT, OutputPower REAL, ACVolPhaseA REAL, ACVolPhaseB REAL, ACVolPhaseC REAL, ACFrequency REAL, ACOutputCurrentA REAL, ACOutputCurrentB REAL, ACOutputCurrentC REAL, DC1InputVol REAL, DC2InputVol REAL, DC1InputCurrent REAL, DC2InputCurrent REAL, DCBusPositiveVol REAL, DCBusNegativeVol REAL, InternalTemper REAL, HeatSinkTemper REAL, InputPowerA REAL, InputPowerB REAL, TotalOutputPower REAL);
CREATE TABLE EventData (DeviceID INTEGER, LogTime TEXT, EventType TEXT, EventIndex TEXT, EventParameter TEXT, InverterGood INTEGER);
CREATE TABLE TemperatureData (DeviceID INTEGER, LogTime TEXT, Temperature REAL);
CREATE TABLE TemperatureDataH (DeviceID INTEGER, LogTime TEXT, Temperature REAL);
CREATE TABLE IlluminationData (DeviceID INTEGER, LogTime TEXT, Illumination REAL);
CREATE TABLE IlluminationDataH (DeviceID INTEGER, LogTime TEXT, Illumination REAL);
