-- Billing tables. Row 1 of each table is the empty record; real rows start at 2.
CREATE TABLE FeatureSwitches (FeatureSwitchesKey INTEGER PRIMARY KEY AUTOINCREMENT, Feature INTEGER NOT NULL DEFAULT 0, IsActivated INTEGER NOT NULL DEFAULT 0);
CREATE TABLE ApprovalGroup (ApprovalGroupKey INTEGER PRIMARY KEY AUTOINCREMENT, ApprovalGroupName TEXT);
CREATE TABLE ApprovalScheme (ApprovalSchemeKey INTEGER PRIMARY KEY AUTOINCREMENT, SchemeName TEXT, ApprovalGroupKey INTEGER NOT NULL DEFAULT 1, ApprovalAmount NUMERIC NOT NULL DEFAULT 0);
CREATE TABLE Adjustment (AdjustmentKey INTEGER PRIMARY KEY AUTOINCREMENT, Amount NUMERIC NOT NULL DEFAULT 0, AwaitingApproval INTEGER NOT NULL DEFAULT 0, ApprovalGroupKey INTEGER NOT NULL DEFAULT 1, ApprovalSchemeKey INTEGER NOT NULL DEFAULT 1);
CREATE TABLE DepositAdjustment (DepositAdjustmentKey INTEGER PRIMARY KEY AUTOINCREMENT, Amount NUMERIC NOT NULL DEFAULT 0, AwaitingApproval INTEGER NOT NULL DEFAULT 0, ApprovalGroupKey INTEGER NOT NULL DEFAULT 1, ApprovalSchemeKey INTEGER NOT NULL DEFAULT 1);
CREATE TABLE Refund (RefundKey INTEGER PRIMARY KEY AUTOINCREMENT, Amount NUMERIC NOT NULL DEFAULT 0, AwaitingApproval INTEGER NOT NULL DEFAULT 0, ApprovalGroupKey INTEGER NOT NULL DEFAULT 1, ApprovalSchemeKey INTEGER NOT NULL DEFAULT 1);
INSERT INTO FeatureSwitches (FeatureSwitchesKey) VALUES (1);
INSERT INTO ApprovalGroup (ApprovalGroupKey) VALUES (1);
INSERT INTO ApprovalScheme (ApprovalSchemeKey) VALUES (1);
INSERT INTO Adjustment (AdjustmentKey) VALUES (1);
INSERT INTO DepositAdjustment (DepositAdjustmentKey) VALUES (1);
INSERT INTO Refund (RefundKey) VALUES (1);
