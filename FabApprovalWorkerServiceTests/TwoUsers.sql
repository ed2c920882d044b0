INSERT INTO Users (UserID, LoginID, FirstName, LastName, Email, IsAdmin, LastLogin, OOO, OOOStartDate, OOOExpirationDate, DelegatedTo, CanViewITAR, IsManager)
VALUES (1, 'fred', 'fred', 'flintstone', 'fred.flintstone@email.com', 1, '2024-05-06 07:08:09', 0, '2024-01-01 00:00:00', '2024-01-02 00:00:00', 0, 1, 0),
       (2, 'barney', 'barney', 'rubble', 'barney.rubble@email.com', 0, '2024-05-06 10:11:12', 0, '2024-01-01 00:00:00', '2024-01-02 00:00:00', 1, 1, 1);
