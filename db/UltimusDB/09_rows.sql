-- The start steps of the processes the program starts (UltimusClass.GetStartTaskID).
INSERT INTO INITIATE (INITIATEID, PROCESSNAME, PROCESSVERSION, STEPLABEL) VALUES ('ProjectRegistration-Begin', 'ProjectRegistration', 1, 'Begin'), ('DGRegistry-Begin', 'DGRegistry', 1, 'Begin'),
    ('Offer-Begin', 'Offer', 1, 'Begin'), ('Order-Begin', 'Order', 1, 'Begin')
GO
