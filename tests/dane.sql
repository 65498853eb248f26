-- dane testów; {W} dzień wydawki, {W2} dzień zapisów wydawki, {E} dzień magazynu (dziś, po 20:00 jutro), {DALEKO} poza 30 dniami
insert into nieruszac values ('24','6','1','15','06','2');
insert into setup (nazwa, wartosc) values ('W:NIP','1234567890'), ('Set_Ilość_Kursów','3');
insert into UZYTKOWNICY (nazwisko_uzytkownika, haslo, stanowisko, lokalizacja, ActEWydawka, ActEMpMw) values
  ('Kowalski','tajne','','Hala',-1,0), ('Nowak','nowe','K2','Hala',-1,-1), ('Zieliński','z','','Sklep',0,-1);
insert into s_wagi (IDwagi, nazwa, RodzajAso, Grupaaso) values (1,'eWydawka','',''), (2,'eMag','P','Chleby');
insert into Kontrahenci (konh_naz_skrot, konh_nazwa, konh_kod, konh_numer, kartotekakh) values
  ('SKLEP1','Sklep Pierwszy','K1',1,''), ('SKLEP2','Sklep Drugi','K2',2,'KS'), ('SKLEP3','Sklep Trzeci','K3',3,''), ('SKLEP4','Sklep Czwarty','K4',4,'');
insert into s_grupy_produkcyjne (Grupa_w_Zam) values ('Piekarnia'), ('Cukiernia');
insert into Produkty (prod_naz_skrot, prod_nazwa_id, prod_numer_id, prod_kod_ean, act_sale, rodzaj, grupa6, grupa, id_grprod) values
  ('CHLEB','Chleb wiejski',1,'5900000000011',1,'P','Chleby','Pieczywo',1), ('BULKA','Bułka kajzerka',2,'5900000000028',1,'P','Bułki','Pieczywo',1),
  ('SERNIK','Sernik',3,'5900000000035',1,'P','Ciasta','Ciasta',2), ('KOSZ','Kosz plastikowy',4,'5900000000042',0,'T','','Kosze',1);
insert into Produkty_parametry (prod_id, act_Ewydawka) values (1,1), (3,1);
insert into Produkty_parametry2 (prod_id, id_parametru, wartoscl) values (2,26,0.5);
insert into S_trasyzam (ID_KierTr, nazwa_trasy, active) values (-1,'TRASA A',-1), (-2,'TRASA B',-1), (-3,'TRASA STARA',0);
insert into s_magazyny (nazwa) values ('główny');
insert into S_RODZAJ_MWP (ID_MWP, sm_id) values (1,1);
insert into S_SPOSOB_NUMERACJI (sm_id, nag_mp) values (1,'MW');
insert into dok_zam (konh_id, data, tryb) values (1,'{W}',1), (2,'{W}',3), (3,'{W}',0), (1,'{E}',1), (3,'{E}',1), (4,'{DALEKO}',1),
  (1,'{W2}',1), (2,'{W2}',3), (3,'{W2}',5), (4,'{W2}',1);
insert into dok_zam_zawart (zam_id, prod_id, ilosc1, ilosc2) values (1,1,10,0), (1,2,5,3), (2,1,4,0), (2,3,2,0), (3,3,6,0), (4,1,7,0), (4,2,0,2), (5,2,6,0), (6,1,1,0),
  (7,1,8,0), (7,2,2,0), (8,1,3,0), (9,3,5,0), (10,2,0,4);
insert into dok_zam_kierowcy (zam_id, kier_id1, kier_id2) values (1,-1,-2), (2,-2,0), (3,-1,0), (4,-1,-2), (5,-2,0), (6,-1,0), (7,-1,0), (8,-1,0), (9,-2,0), (10,0,-2);
-- dokumenty magazynu na dzień {E}: trasa B, kurs 2
insert into dok_mw (ddout_data_wyst, konh_id, magazyn_id, id_trasy, zmiany_nr, id_sklepu, id_grprod, mwp_id) values ('{E}',0,1,-2,2,0,1,1);
insert into dok_mp (ddout_data_wyst, konh_id, magazyn_id, id_trasy, zmiany_nr, id_sklepu, id_grprod, mwp_id) values ('{E}',0,1,-2,2,0,1,1);
insert into dok_dz (ddout_data_wyst, konh_id, magazyn_id, id_trasy, zmiany_nr, id_sklepu, id_grprod) values ('{E}',0,1,-2,2,0,1);
insert into dok_pw (ddout_data_wyst, konh_id, magazyn_id, id_trasy, zmiany_nr, id_sklepu, id_grprod) values ('{E}',0,1,-2,2,0,1);
insert into dok_mw_zawart (ddout_id, prod_id, zddout_ilosc, zdata_utworzenia, zdata_operacji) values (1,1,10,'{E}','{E}');
insert into dok_mp_zawart (ddout_id, prod_id, zddout_ilosc, zdata_utworzenia, zdata_operacji) values (1,1,3,'{E}',getdate());
insert into dok_dz_zawart (ddout_id, prod_id, zddout_ilosc, zddout_ilosc_braki) values (1,1,4,1);
insert into dok_pw_zawart (ddout_id, prod_id, zddout_ilosc) values (1,1,2);
