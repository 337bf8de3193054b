-- Column 0 is the word number; column n holds the words of language n (Config.set field 9 + 1).
CREATE TABLE Language (ID INTEGER, English TEXT, Chinese TEXT);
