CREATE TABLE tblCentralaLog ([DATE] DATETIME, Ext1 TEXT, Time TEXT, Ext TEXT, CO TEXT, DialNumber TEXT, Duration TEXT, Code TEXT);
CREATE TABLE tblTarifi (BeginsWith TEXT, NotContinueWith TEXT, PricePer10Seconds DOUBLE);
CREATE TABLE tblLocal (PricePer10Seconds DOUBLE, ChargeByImpuls BIT, PricePerImpuls DOUBLE);
