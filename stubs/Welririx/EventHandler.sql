CREATE TABLE EventHandler (HandlerKey INTEGER PRIMARY KEY, HandlerDisplayName TEXT NOT NULL);
