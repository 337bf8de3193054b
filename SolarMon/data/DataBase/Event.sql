CREATE TABLE AllEvent (Date TEXT, EventType TEXT, MachineName TEXT, EventIndex TEXT);
